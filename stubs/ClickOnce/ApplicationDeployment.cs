// Stands in for ClickOnce (System.Deployment.Application: ApplicationDeployment, UpdateCheckInfo and
// the deployment exceptions), which Mono's System.Deployment.dll lacks. It reports what ClickOnce
// reports for a copy it did not deploy: IsNetworkDeployed is false and CurrentDeployment throws.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        /// <summary>False: this copy was not installed by ClickOnce.</summary>
        public static bool IsNetworkDeployed => false;

        /// <summary>Throws, as ClickOnce does for an application it did not deploy.</summary>
        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidDeploymentException("Application identity is not set.");

        // No instance exists (CurrentDeployment always throws), so these are never reached.
        public bool IsFirstRun { get; }
        public Version CurrentVersion { get; }
        public string UpdatedApplicationFullName { get; }
        public DateTime TimeOfLastUpdateCheck { get; }
        public Uri UpdateLocation { get; }

        public UpdateCheckInfo CheckForDetailedUpdate()
        {
            throw new InvalidDeploymentException("Application identity is not set.");
        }
    }

    public class UpdateCheckInfo
    {
        private UpdateCheckInfo()
        {
        }

        public bool UpdateAvailable { get; }
        public bool IsUpdateRequired { get; }
        public Version AvailableVersion { get; }
        public Version MinimumRequiredVersion { get; }
    }

    public class DeploymentException : SystemException
    {
        public DeploymentException(string message) : base(message)
        {
        }
    }

    public class DeploymentDownloadException : DeploymentException
    {
        public DeploymentDownloadException(string message) : base(message)
        {
        }
    }

    public class InvalidDeploymentException : DeploymentException
    {
        public InvalidDeploymentException(string message) : base(message)
        {
        }
    }
}
