/*
 * Makes the MVVM Light SimpleIoc container the common service locator and exposes view models as
 * properties for XAML bindings. The static constructor registers design-time service
 * implementations inside a designer and runtime ones otherwise, then registers shared managers and
 * the view models. It creates several view models up front, so that LogOnViewModel, for instance,
 * is already loading user data and listening for messenger messages before any view asks for it.
 * Each property resolves through the locator, and SimpleIoc returns the same instance on repeated
 * unkeyed requests.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using GalriTia.Design;
using GalriTia.Model;
using Utilities;

namespace GalriTia.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        static ViewModelLocator()
        {            
            // This must come first: every GetInstance call, here and in classes such as Geoprocess
            // and LayerAnalyzer, goes through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Design mode swaps in design implementations for the same six service interfaces.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                // Create design time view services and models
                SimpleIoc.Default.Register<ILogger, DesignLogger>();
                SimpleIoc.Default.Register<IUserDataService, DesignUserDataService>();
                SimpleIoc.Default.Register<IAuthenticateService, DesignAuthenticateService>();
                SimpleIoc.Default.Register<IOrganizationAdminService, DesignOrganizationAdminService>();
                SimpleIoc.Default.Register<IHostedDataService, DesignHostedDataService>();
                SimpleIoc.Default.Register<IAnalyzeMapService, DesignAnalyzeMapService>();
            }
            else
            {
                // Create run time view services and models
                SimpleIoc.Default.Register<ILogger, Logger>();
                SimpleIoc.Default.Register<IUserDataService, UserDataService>();
                SimpleIoc.Default.Register<IAuthenticateService, AuthenticateService>();
                SimpleIoc.Default.Register<IOrganizationAdminService, OrganizationAdminService>();
                SimpleIoc.Default.Register<IHostedDataService, HostedDataService>();
                SimpleIoc.Default.Register<IAnalyzeMapService, AnalyzeMapService>();
            }
            // Registered as concrete types in both modes. LayerAnalyzer resolves DirectoryManager
            // from this container.
            SimpleIoc.Default.Register<FileManager>();
            SimpleIoc.Default.Register<DirectoryManager>();

            SimpleIoc.Default.Register<EulaViewModel>();
            // SimpleIoc supplies constructor arguments from the registrations above when it
            // creates an instance, for example IUserDataService and IAuthenticateService for
            // LogOnViewModel.
            SimpleIoc.Default.Register<LogOnViewModel>();
            SimpleIoc.Default.Register<WelcomeViewModel>();
            SimpleIoc.Default.Register<OrganizationsViewModel>();
            SimpleIoc.Default.Register<JobsViewModel>();
            SimpleIoc.Default.Register<JallenexLayersViewModel>();
            SimpleIoc.Default.Register<AddLayerViewModel>();
            SimpleIoc.Default.Register<RepublishViewModel>();

            try
            {
                // Eager creation; EulaViewModel and WelcomeViewModel are left until first access.
                // If one constructor throws, the view models after it in this list are not created
                // here, and instead are created the first time their property is read.
                ServiceLocator.Current.GetInstance<LogOnViewModel>();
                ServiceLocator.Current.GetInstance<OrganizationsViewModel>();
                ServiceLocator.Current.GetInstance<JobsViewModel>();
                ServiceLocator.Current.GetInstance<JallenexLayersViewModel>();
                ServiceLocator.Current.GetInstance<AddLayerViewModel>();
                ServiceLocator.Current.GetInstance<RepublishViewModel>();
            }
            catch (Exception ex)
            {
                ILogger logger = ServiceLocator.Current.GetInstance<ILogger>();
                // The failure is logged and swallowed, so the static constructor itself does not
                // throw for it.
                logger?.Error($"Detected exception during ViewModel instantiations{ex}");
            }
        }

        /// <summary>
        /// Resolves on every read. SimpleIoc returns the same instance each time, so bindings share
        /// one view model.
        /// </summary>
        public EulaViewModel EulaViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<EulaViewModel>();
            }
        }

        public LogOnViewModel LogOnViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LogOnViewModel>();
            }
        }

        public WelcomeViewModel WelcomeViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<WelcomeViewModel>();
            }
        }

        public OrganizationsViewModel OrganizationsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<OrganizationsViewModel>();
            }
        }

        public JobsViewModel JobsViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<JobsViewModel>();
            }
        }

        public JallenexLayersViewModel JallenexLayersViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<JallenexLayersViewModel>();
            }
        }

        public AddLayerViewModel AddLayerViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddLayerViewModel>();
            }
        }

        public RepublishViewModel RepublishViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<RepublishViewModel>();
            }
        }
    }
}
