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
    }
}
