using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Model;

namespace GalriTia.ViewModel
{
	/// <summary>
	/// This class contains properties that a View can data bind to.
	/// <para>
	/// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
	/// </para>
	/// <para>
	/// You can also use Blend to data bind with the tool's support.
	/// </para>
	/// <para>
	/// See http://www.galasoft.ch/mvvm/getstarted
	/// </para>
	/// </summary>
	public class JobsViewModel : ViewModelBase
	{		
		private const string KeyPropertyName = "Key";
		private string key;

		private const string PublishJobsPropertyName = "PublishJobs";
		private ICollection<PublishJob> publishJobs = new List<PublishJob>();

        private const string IsCancelAllJobsEnabledPropertyName = "IsCancelAllJobsEnabled";
        private bool isCancelAllJobsEnabled = true;

		/// <summary>
		/// Initializes a new instance of the JobsViewModel class.
		/// </summary>
		public JobsViewModel()
		{
			CancelAllJobsCommand = new RelayCommand(CancelAllJobs);
			
			Messenger.Default.Register<PublishJob>(this, Publish);
        }

		public RelayCommand CancelAllJobsCommand { get; set; }

		/// <summary>
		/// Gets and sets the Key property.
		/// Changes to that property's value raise the PropertyChanged event. 
		/// </summary>
		public string Key
		{
			get
			{
				return key;
			}

			set
			{
				if (key == value)
				{
					return;
				}
				key = value;
				RaisePropertyChanged(KeyPropertyName);
			}
		}

		/// <summary>
		/// Gets and sets the PublishJobs property.
		/// Changes to that property's value raise the PropertyChanged event.
		/// </summary>
		public ICollection<PublishJob> PublishJobs
		{
			get
			{
				return publishJobs;
			}
			
			set
			{
				if (publishJobs == value)
				{
					return;
				}
				
				publishJobs = value;
				RaisePropertyChanged(PublishJobsPropertyName);	
			}
		}

        /// <summary>
        /// Gets and sets the IsCancelAllJobsEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsCancelAllJobsEnabled
        {
            get
            {
                return isCancelAllJobsEnabled;
            }

            set
            {
                if (isCancelAllJobsEnabled == value)
                {
                    return;
                }
                isCancelAllJobsEnabled = value;
                RaisePropertyChanged(IsCancelAllJobsEnabledPropertyName);
            }
        }

		public bool OnBeforeCloseDocument()
		{
			// Returning true tells the caller to cancel the close. This happens only when local
			// jobs are active and the user answers No.
			if (IsBusy())
			{
				MessageBoxResult result = MessageBox.Show("Closing this document now may interrupt your current Jallenex Upload jobs. Do you want to continue closing this document?", "Jallenex Uploader", MessageBoxButton.YesNo);
				if(result == MessageBoxResult.No)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		private bool IsBusy()
		{
			bool ret = false;
			foreach (var publishJob in PublishJobs)
			{
				// Active jobs marked as remote do not block closing the document.
				if (publishJob.IsActive() && !publishJob.IsRemote())
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		private void ReceiveKey(AuthenticateData data)
		{
			this.key = data.Key;
		}

		private void Publish(PublishJob publishJob)
		{
			ICollection<PublishJob> currentJobs = PublishJobs;
			// The property is set to null first, so reassigning the same collection counts as a
			// change and raises PropertyChanged. Otherwise the equality check would suppress the
			// notification and bindings would not see the added job.
			PublishJobs = null;
			currentJobs.Add(publishJob);
            PublishJobs = currentJobs;
			// The job starts only after it is in the list, so IsBusy and cancel-all can already
			// see it.
			publishJob.Publish();
		}

		private void CancelAllJobs()
		{
			foreach (var job in PublishJobs)
			{
                job.Cancel();
			}
		}		
	}
}
