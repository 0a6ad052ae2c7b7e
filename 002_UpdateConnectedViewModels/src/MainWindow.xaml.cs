/*
 * Loads the window's XAML, then binds it to a MainWindowViewModel that receives the window.
 */
using System.Windows;

using UpdateConnected.ViewModels;

namespace UpdateConnected
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel(this);
        }
    }
}
