/*
 * Registers the Syncfusion license, then at startup loads the embedded FluentFTP assembly and
 * hooks AssemblyResolve so the runtime gets it from EmbeddedAssembly's cache, then removes old
 * directories.
 */
using System;
using System.Reflection;
using System.Windows;
using IxvaTra.Entities;
using Syncfusion.Licensing;

namespace IxvaTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var resourceName = "IxvaTra.Sources.FluentFTP.dll";
            EmbeddedAssembly.Load(resourceName, "FluentFTP.dll");
            // Load has to run first, because the handler only answers names already in the cache
            // and returns null for any other name.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            base.OnStartup(e);
            AppConfig.DeleteOldDirectories();
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return EmbeddedAssembly.Get(args.Name);
        }
    }
}
