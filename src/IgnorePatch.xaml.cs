using System.Linq;

namespace dalviLia
{
    /// <summary>
    /// Interaction logic for IgnorePatch.xaml
    /// </summary>
    public partial class IgnorePatch
    {
        /// <summary>
        /// Shares the application's view model, so the ticked rows are the same objects the rest of
        /// the app sees; this fails if Application.Current is not App.
        /// </summary>
        public IgnorePatch()
        {
            InitializeComponent();
            DataContext = (System.Windows.Application.Current as App).VM; 
        }
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close(); 
        }

        /// <summary>
        /// The header check box ticks or clears every row; the rows raise no change notice, so the
        /// list is refreshed to show their new state.
        /// </summary>
        private void chkAllPatches_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (ixreRioCPSFromCD row in IgnorePatches.Items)
            {
                row.isSelected = chkAllPatches.IsChecked == true;
            }
            IgnorePatches.Items.Refresh();
        }

        /// <summary>
        /// Adds each ticked row, as productCode:FinalVersion of its patch (the form the web
        /// searches look up), to the ignored list, stores the list and closes.
        /// </summary>
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var vm = (ViewModel)DataContext;
            foreach (ixreRioCPSFromCD row in IgnorePatches.Items)
            {
                if (row.isSelected)
                {
                    IxreRioPatch patch = vm.ColCurIxreRioPatches.First(p => p.productCode == row.productCode);
                    vm._UserSettings.IgnorePatchesList.Add(row.productCode + ":" + patch.FinalVersion);
                }
            }
            vm._UserSettings.SaveIngnoredPatchesList();
            Close();
        }
    }
}
