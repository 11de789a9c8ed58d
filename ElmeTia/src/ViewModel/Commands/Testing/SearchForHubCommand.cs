/*
 * Awaits the hub locator's search and shows a notification saying whether another application
 * instance was found. No canExecute delegate is set here.
 */
using ElmeTia.Model;
using ElmeTia.Utilities;
using System.Threading.Tasks;

namespace ElmeTia.ViewModel.Commands.Testing
{
    public class SearchForHubCommand : RelayCommandAsync<object>
    {
        private readonly IHubLocator hubLocator;

        public SearchForHubCommand(IHubLocator hubLocator)
        {
            this.hubLocator = hubLocator;
            execute = Search;
        }

        private async Task Search(object param)
        {
            if (await hubLocator.SearchForHubAsync())
            {
                MessageBox.ShowNotification("Another application instance found", "Message");
            }
            else
            {
                MessageBox.ShowNotification("No other application instance found", "Message");
            }
        }
    }
}
