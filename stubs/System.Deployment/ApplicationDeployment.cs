// Stands in for ClickOnce's ApplicationDeployment (System.Deployment.Application), which Mono ships
// empty. A program run under Mono is never a ClickOnce install, so it answers as ClickOnce does for a
// program that was not deployed by it: not network-deployed, and no current deployment.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }

        public Version CurrentVersion { get; private set; }
    }

    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message)
            : base(message)
        {
        }
    }
}
