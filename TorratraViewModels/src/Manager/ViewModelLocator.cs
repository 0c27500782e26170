/*
 * Sets up MvvmLight's SimpleIoc as the common service locator, registers view model types and
 * exposes some of them as properties. Each getter resolves through ServiceLocator on every read.
 * SimpleIoc hands back the same cached instance per type by default, so every reader shares one
 * view model.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using WpfComponents.BaseWpfDecorators;
using Torratra.ViewModels.MainArea;

namespace Torratra.ViewModels.Manager
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Must run before any getter below, since they all go through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registration happens in the constructor, so it runs once for each locator instance
            // created.
            SimpleIoc.Default.Register<VelvivelWindowViewModel>();
            SimpleIoc.Default.Register<MessageWindowViewModel>();
            SimpleIoc.Default.Register<SamplesViewModel>();
            SimpleIoc.Default.Register<LibraryManagerViewModel>();
            SimpleIoc.Default.Register<TrainingSetManagerViewModel>();
            SimpleIoc.Default.Register<OperatingProceduresViewModel>();
        }

        public VelvivelWindowViewModel MainWindow => ServiceLocator.Current.GetInstance<VelvivelWindowViewModel>();

        public MessageWindowViewModel MessageWindowViewModel => ServiceLocator.Current.GetInstance<MessageWindowViewModel>();

        public SamplesViewModel SamplesViewModel => ServiceLocator.Current.GetInstance<SamplesViewModel>();

        public OperatingProceduresViewModel OperatingProceduresViewModel => ServiceLocator.Current.GetInstance<OperatingProceduresViewModel>();

        public TrainingSetManagerViewModel TrainingSetManagerViewModel => ServiceLocator.Current.GetInstance<TrainingSetManagerViewModel>();
    }
}
