/*
 * Builds one Ninject kernel for the process and hands out objects from it. The private constructor
 * binds logging, settings, status, communication and conversational agent services, then the view
 * models. It then picks the app info and registration service by the package display name.
 * GetInstance creates the resolver on first use and returns the same one after that. UI objects
 * the kernel cannot build itself are bound later through the Set methods: the log text block, its
 * scroll viewer and the main dispatcher. RichTextBlockLogger's named constructor arguments are
 * filled from these bindings.
 */
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.Logging;
using MvaUwpApplication.Services;
using MvaUwpApplication.Services.Communication;
using MvaUwpApplication.Services.Mva;
using MvaUwpApplication.ViewModels;
using MvaAppShared.Logging;
using Ninject;
using System;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using MvaAppWinSdkShared.Context;
using MvaAppApiShared.Info;
using MvaAppApiShared.Services;
using MvaAppShared;

namespace MvaUwpApplication.DependencyInjection
{
    public class DependencyResolver
    {
        private IKernel _kernel;

        /// <summary>
        /// Assigned on the first GetInstance call and kept for the rest of the process.
        /// </summary>
        private static DependencyResolver _instance;

        private DependencyResolver()
        {
            this._kernel = new StandardKernel();

            // Lets a binding that yields null be injected as null rather than failing activation.
            // For example, a null ScrollViewer passed to SetRichTextBlockLoggerObjects reaches
            // RichTextBlockLogger, whose scrollToBottom checks for it.
            this._kernel.Settings.AllowNullInjection = true;

            this._kernel.Bind<ILoggerService>().To<LoggerService>().InSingletonScope();
            // FileLogger is bound here. SetRichTextBlockLoggerObjects later adds a second ILogger
            // binding alongside this one rather than replacing it.
            this._kernel.Bind<ILogger>().To<FileLogger>().InSingletonScope();

            this._kernel.Bind<IUwpToExtensionCommunicationService>().To<UwpToExtensionAppCommunicationService>().InSingletonScope();

            this._kernel.Bind<IStatusContext>().To<StatusContext>().InSingletonScope();

            this._kernel.Bind<IAppSettingsContext>().To<AppSettingsContext>().InSingletonScope();

            this._kernel.Bind<IDetectionDateTimesCollection>().To<DetectionDateTimesCollection>().InSingletonScope();

            this._kernel.Bind<ILocalSettingsHandler>().To<LocalSettingsHandler>().InSingletonScope();

            //Injections on Services, those that are services and might use resolver to inject a ViewModels.
            this.bindServices();

            //Injections on View Models.
            //This cannot be done in bindServices as it would create circular reference and ideally should not be done there ;p
            this.bindViewModels();

            // Here, based on the application that is running we will create specific bindings 

            String applicationName = Windows.ApplicationModel.Package.Current.DisplayName;

            // The display name chooses the app-specific bindings. A name other than the three
            // cases leaves IMvaAppInfo and IMvaRegistrationService unbound.
            switch (applicationName)
            {
                case "MvaApplicationOne":
                    // The app info binding has no scope, so each resolve creates a new object,
                    // unlike the singleton registration service beside it.
                    this._kernel.Bind<IMvaAppInfo>().To<MvaApplicationOneInfo>();
                    this._kernel.Bind<IMvaRegistrationService>().To<MvaApplicationOneRegistrationService>().InSingletonScope();
                    break;
                case "MvaApplicationTwo":
                    this._kernel.Bind<IMvaAppInfo>().To<MvaApplicationTwoInfo>();
                    this._kernel.Bind<IMvaRegistrationService>().To<MvaApplicationTwoRegistrationService>().InSingletonScope();
                    break;
                case "MvaApplicationThree":
                    this._kernel.Bind<IMvaAppInfo>().To<MvaApplicationThreeInfo>();
                    this._kernel.Bind<IMvaRegistrationService>().To<MvaApplicationThreeRegistrationService>().InSingletonScope();
                    break;
            }

        }

        public static DependencyResolver GetInstance()
        {
            // Later calls return this same resolver, including any bindings the Set methods have
            // added since.
            if(_instance == null)
            {
                _instance = new DependencyResolver();
            }
                
            return _instance;
        }

        public void SetRichTextBlockLoggerObjects(RichTextBlock richTextBlock, ScrollViewer scrollViewer)
        {
            // These names must match the Named attributes on RichTextBlockLogger's constructor;
            // that is how the logger is given these two controls.
            this._kernel.Bind<RichTextBlock>().ToConstant(richTextBlock).Named("LoggerRichTextBlock");
            this._kernel.Bind<ScrollViewer>().ToConstant(scrollViewer).Named("LoggerScrollViewer");

            this._kernel.Bind<ILogger>().To<RichTextBlockLogger>().InSingletonScope();
        }

        public void SetMainWindowCoreDispatcher(CoreDispatcher dispatcher)
        {
            // Because the binding is named, only arguments marked MainWindowCoreDispatcher, such
            // as the one RichTextBlockLogger takes, receive this dispatcher.
            this._kernel.Bind<CoreDispatcher>().ToConstant(dispatcher).Named("MainWindowCoreDispatcher");
        }

        public T Get<T>()
        {
            // Any Ninject resolution error, for example an unbound interface, reaches the caller
            // from here.
            return this._kernel.Get<T>();
        }

        private void bindServices()
        {
            //CA Service
            this._kernel.Bind<IConversationalAgentSessionHandler>().To<ConversationalAgentSessionHandler>().InSingletonScope();

            this._kernel.Bind<IConversationalAgentRecorder>().To<ConversationalAgentRecorder>().InSingletonScope();

            this._kernel.Bind<IKeywordDetectionHandler>().To<KeywordDetectionHandler>().InSingletonScope();

            //CA APP Communication Service
            this._kernel.Bind<IExtensionAppToUwpCommunicationService>().To<ExtensionAppToUwpCommunicationService>().InSingletonScope();

            //Background task
            this._kernel.Bind<IConversationalAgentBackgroundTaskRegisterService>().To<ConversationalAgentBackgroundTaskRegisterService>().InSingletonScope();

            //OTHER SERVICES THAT ARE CALLED ON INITIALIZATION
            this._kernel.Bind<ITaskService>().To<TaskService>();

            this._kernel.Bind<ISoundPlayerService>().To<SoundPlayerService>().InSingletonScope();

            this._kernel.Bind<IApplicationStatusService>().To<ApplicationStatusService>().InSingletonScope();

            this._kernel.Bind<IMvaApplicationInfoHolder>().To<MvaApplicationInfoHolder>().InSingletonScope();

            this._kernel.Bind<IKeywordActivationModelHelper>().To<KeywordActivationModelHelper>().InSingletonScope();

            // TimeService and PrivacySettingsHandler have no scope, so every resolve builds a
            // fresh instance.
            this._kernel.Bind<ITimeService>().To<TimeService>();
            
            this._kernel.Bind<IPrivacySettingsHandler>().To<PrivacySettingsHandler>();
        }

        private void bindViewModels()
        {
            // The view models are singletons, so every consumer that resolves one shares the same
            // instance and its state.
            this._kernel.Bind<IPrivacySettingsViewModel>().To<PrivacySettingsViewModel>().InSingletonScope();
            this._kernel.Bind<IDetectionFlowViewModel>().To<DetectionFlowViewModel>().InSingletonScope();
            this._kernel.Bind<IMvaStatusViewModel>().To<MvaStatusViewModel>().InSingletonScope();
            this._kernel.Bind<IAdditionalButtonsViewModel>().To<AdditionalButtonsViewModel>().InSingletonScope();
        }


   }
}
