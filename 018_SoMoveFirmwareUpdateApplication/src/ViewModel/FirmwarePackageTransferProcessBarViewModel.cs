using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SoMove.FirmwareUpdateApplication.ViewModel
{
    /// <summary>
    /// ViewModel of the two transfer progress bars: the overall progress and the current step.
    /// </summary>
    public class FirmwarePackageTransferProcessBarViewModel : INotifyPropertyChanged
    {
        private double _globalStepCurrentProgress;
        private double _currentStepCurrentProgress;
        private string _globalProgressInfo;
        private string _currentProgressStepInfo;
        private Visibility _progressVisibility = Visibility.Collapsed;

        public double GlobalStepCurrentProgress
        {
            get => _globalStepCurrentProgress;
            set
            {
                _globalStepCurrentProgress = value;
                OnPropertyChanged(nameof(GlobalStepCurrentProgress));
            }
        }

        public double CurrentStepCurrentProgress
        {
            get => _currentStepCurrentProgress;
            set
            {
                _currentStepCurrentProgress = value;
                OnPropertyChanged(nameof(CurrentStepCurrentProgress));
            }
        }

        public string GlobalProgressInfo
        {
            get => _globalProgressInfo;
            set
            {
                _globalProgressInfo = value;
                OnPropertyChanged(nameof(GlobalProgressInfo));
            }
        }

        public string CurrentProgressStepInfo
        {
            get => _currentProgressStepInfo;
            set
            {
                _currentProgressStepInfo = value;
                OnPropertyChanged(nameof(CurrentProgressStepInfo));
            }
        }

        public Visibility ProgressVisibility
        {
            get => _progressVisibility;
            set
            {
                _progressVisibility = value;
                OnPropertyChanged(nameof(ProgressVisibility));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
