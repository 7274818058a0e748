// The start: Android's part on the stand-in device. Reads one event a line (see Host.Events) until the app quits.
using AndroidHost;

Host.Start();
while (!AndroidDevice.Quit && Console.ReadLine() is { } line)
{
    if (!string.IsNullOrWhiteSpace(line)) Host.Send(line);
}
