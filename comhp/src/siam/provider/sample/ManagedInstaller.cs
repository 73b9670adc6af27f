/*
 * Exposes the default WMI management installer so installer tools can register this assembly's
 * instrumentation schema.
 */
using System.ComponentModel;
using System.Management;
using System.Management.Instrumentation;
using com.hp.siam;

namespace com.hp.siam.provider.sample
{
  [RunInstaller(true)]
  public class ManagedInstaller : DefaultManagementInstaller
  {
    public ManagedInstaller()
    {
    }
  }
} // namespace
