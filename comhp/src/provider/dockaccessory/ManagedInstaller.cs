using System.Collections;
using System.ComponentModel;
using System.Management.Instrumentation;

namespace com.hp.provider.dockaccessory
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find this class and register the management
    /// instrumentation during install.
    /// </summary>
    [RunInstaller(true)]
    public class ManagedInstaller : DefaultManagementInstaller
    {
        protected override void OnCommitting(IDictionary savedState)
        {
            // Call the base method to continue the regular installation process.
            base.OnCommitting(savedState);
        }

    }
}
