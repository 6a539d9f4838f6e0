/*
 * Builds the chat view: it creates a ChatViewModel, gives it the control's Dispatcher so peer
 * callbacks can reach the UI thread, makes it the data context for bindings, and passes the
 * button's text to the view model for sending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Syrorel.Net.Chat.Desktop.ViewModel;

namespace Syrorel.Net.Chat.Desktop
{
    public partial class MainPage : UserControl
    {
        // The control's viewmodel.
        ViewModel.ChatViewModel _viewModel;

        public MainPage()
        {
        
            InitializeComponent();
            // Create our viewmodel.
            _viewModel = new ChatViewModel()
            {
                UIDispatcher = Dispatcher
            };
            // Set the data context of the control to be the viewmodel.
            DataContext = _viewModel;

            // The handler receives each incoming message after the view model has already added it
            // to MessageList.
            _viewModel.IncomingMessageReceived += new EventHandler<ChatViewModel.IncomingMessageReceivedEventArgs>(_viewModel_IncomingMessageReceived);

            
        }

        void _viewModel_IncomingMessageReceived(object sender, ChatViewModel.IncomingMessageReceivedEventArgs e)
        {
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string msg = message.Text;
            _viewModel.SendMessage(msg);
        }

    }
}
