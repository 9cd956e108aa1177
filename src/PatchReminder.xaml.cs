/*
 * Turns the reminder-time choice in a list into a reminder interval on the application's view
 * model, then closes the window, while the Close button dismisses it unchanged.
 */
using System.Windows;
namespace dalviLia
{
    /// <summary>
    /// Interaction logic for PatchReminder.xaml
    /// </summary>
    public partial class PatchReminder : Window
    {
        public PatchReminder()
        {
            InitializeComponent();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The index order must match the list items. Each value is the commented duration in
            // minutes times 60,000, so the interval is in milliseconds; for example index 0 gives
            // 15 × 60,000 = 900000. With nothing selected the index is -1, no branch matches, the
            // interval keeps its old value and the window still closes.
            int selectedTimeIndex = this.clstReminderTime.SelectedIndex;
            if(selectedTimeIndex == 0) // 15 min
            {
               (Application.Current as App).VM.NotificationReminderTimerInterval = 900000.00;
            }
            else if (selectedTimeIndex == 1) // 30 min
            {
                (Application.Current as App).VM.NotificationReminderTimerInterval = 1800000.00;
            }
            else if (selectedTimeIndex == 2) // 45 min
            {
                (Application.Current as App).VM.NotificationReminderTimerInterval = 2700000.00;
            }
            else if (selectedTimeIndex == 3) // 1 Hour
            {
                (Application.Current as App).VM.NotificationReminderTimerInterval = 3600000.00;
            }
            else if (selectedTimeIndex == 4) // 2 Hours
            {
                (Application.Current as App).VM.NotificationReminderTimerInterval = 7200000.00;
            }
            else if (selectedTimeIndex == 5) // 5 Hours
            {
                (Application.Current as App).VM.NotificationReminderTimerInterval = 18000000.00;
            }
            this.Close();
        }
    }
}
