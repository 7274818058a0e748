/*
 * Loads environment settings once, in the constructor, from the embedded resource named after the
 * assembly plus ".config.json". Every call to Get returns that same deserialized object.
 */
using App.Helpers;

namespace App.Services;

public class ConfigurationService
{
    private readonly EnvironmentConfig _environmentConfig;

    public ConfigurationService()
    {
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            using var stream = new StreamReader(assembly.GetManifestResourceStream($"{assembly.GetName().Name}.config.json"));
            var result = stream.ReadToEnd();
            _environmentConfig = System.Text.Json.JsonSerializer.Deserialize < EnvironmentConfig>(result);
        }
        catch
        {
            // Any failure, including a missing resource or invalid JSON, is replaced by this one
            // ApplicationException.
            throw new ApplicationException("Failed to load config.json make sure its added and the build action is set to embedded resource");
        }
    }

    public EnvironmentConfig Get()
    {
        return _environmentConfig;
    }
}
