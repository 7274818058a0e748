// Stand-in for Microsoft.Azure.NotificationHubs (not served here): a hub that keeps installations by id.
using System.Data.Common;
using AndroidHost;

namespace Microsoft.Azure.NotificationHubs;

public enum NotificationPlatform { Apns, FcmV1 }

public class Installation
{
    public string InstallationId { get; set; } = "";
    public NotificationPlatform Platform { get; set; }
    public string PushChannel { get; set; } = "";
    public bool PushChannelExpired { get; set; }
    public IList<string> Tags { get; set; } = [];
}

public class NotificationHubClient
{
    /// <summary>
    /// Installations are kept only in memory, shared by all clients and lost when the process ends.
    /// The real client stores them in the service.
    /// </summary>
    private static readonly Dictionary<string, Installation> installations = new();
    private readonly string endpoint;
    private readonly string hubPath;

    private NotificationHubClient(string endpoint, string hubPath)
    {
        this.endpoint = endpoint;
        this.hubPath = hubPath;
    }

    public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
    {
        var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
        foreach (var key in new[] { "Endpoint", "SharedAccessKeyName", "SharedAccessKey" })
            if (!parts.ContainsKey(key)) throw new ArgumentException($"The connection string has no {key}");
        return new NotificationHubClient((string)parts["Endpoint"], notificationHubPath);
    }

    public Task CreateOrUpdateInstallationAsync(Installation installation) => AndroidDevice.Later(() =>
    {
        if (!AndroidDevice.Online) throw new HttpRequestException($"No connection to {endpoint}");
        var change = installations.ContainsKey(installation.InstallationId) ? "updated" : "created";
        installations[installation.InstallationId] = installation;
        AndroidDevice.Show($"hub {hubPath}: installation {change} ({installation.Platform}, {installation.InstallationId[..Math.Min(8, installation.InstallationId.Length)]}…) tags: {string.Join(", ", installation.Tags)}");
        return true;
    });
}
