// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment. Mono's System.Deployment is
// empty and these machines never run a network-deployed (ClickOnce) application, so IsNetworkDeployed is
// always false and CurrentDeployment throws, as the framework does for an application that was not deployed.
namespace System.Deployment.Application
{
    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message)
        {
        }
    }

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

        public bool IsFirstRun
        {
            get { return false; }
        }

        public string UpdatedApplicationFullName
        {
            get { return string.Empty; }
        }
    }
}
