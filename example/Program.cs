// Stands in for the Silverlight page (MainPage) at a console: shows each message added to the
// chat's list on its own line and sends each line read from standard input, as the Send button does.
using System;
using Syrorel.Net.Chat.Desktop.ViewModel;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // UIDispatcher stays null: Mono's Dispatcher.BeginInvoke(Delegate, object[]) is not implemented.
            var viewModel = new ChatViewModel();
            viewModel.MessageList.CollectionChanged += (s, e) =>
            {
                foreach (string item in e.NewItems) Console.WriteLine(item);
            };

            string line;
            while ((line = Console.ReadLine()) != null)
                viewModel.SendMessage(line);
        }
    }
}
