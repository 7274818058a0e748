/*
 * Settings bag for the environment name and the push-notification hub values that
 * DeviceRegistration's constructor reads.
 */
namespace App.Helpers
{
    public class EnvironmentConfig
    {
        public string Environment { get; set; }
        public string FireBaseSenderId { get; set; }
        public string FireBaseHubName { get; set; }
        public string FireBaseAzureConnectionString { get; set; }
    }
}
