using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Melradex.Core.Common.MVVM;

namespace Melradex.Core.Common.Search
{
    /// <summary>
    /// Case-insensitive text match where '*' in the user text matches any run of characters.
    /// </summary>
    public static class WildCardComparisonService
    {
        public static bool Compare(string userText, string dataToCompare)
        {
            // Empty or null input on either side never matches.
            if (!string.IsNullOrEmpty(userText) && !string.IsNullOrEmpty(dataToCompare))
            {
                if (userText.Contains("*"))
                {
                    if (CompareWithWildCard(userText, dataToCompare))
                    {
                        return true;
                    }
                }

                else
                {
                    if (CompareWithoutWildCard(userText, dataToCompare))
                        return true;
                }
                
            }
            return false;
        }

        private static bool CompareWithWildCard(string userText, string dataToCompare)
        {
            bool wildCardResult = false;
            // The text is wrapped in '*' so a pattern matches anywhere, e.g. "a*c" becomes "*a*c*"
            // and matches "xabcx".
            string wildCardString = string.Format("{0}{1}{2}", "*", userText, "*");
            // Escaping first makes every other regex character literal; only '*' becomes ".*".
            // Regex.Escape does not escape '?' or '^', so those replacements find nothing.
            Regex regx = new Regex("^" + Regex.Escape(wildCardString).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\^", ".^").Replace("\\^", ".#") + "$", RegexOptions.IgnoreCase);
            if (regx.IsMatch(dataToCompare))
            {
                wildCardResult = true;
            }

            return wildCardResult;
        }

        private static bool CompareWithoutWildCard(string userText, string dataToCompare)
        {
            // Without '*' this is a plain case-insensitive substring test.
            return  dataToCompare.IndexOf(userText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }


    /// <summary>
    /// This class is used to do filtering in search box in navigation controller.
    /// </summary>
    public class GenericSearcher : ObserveableObject
    {
        // Task used to execute search asynch
        private Task _task;

        // Cancellation source used to cancel the tasks.
        CancellationTokenSource _tokenSource;
        private ICollectionView _filteredViewCollection;
        /// <summary>
        /// Milliseconds to wait after the last keystroke before filtering.
        /// </summary>
        private const int TIME_TO_DELAY = 550;// after the user has writte the text, search delay

        /// <summary>
        /// This method implements search asynch trying to
        /// fix lag in search when user do searchs mulpiple times in sequence.
        /// </summary>
        /// <param name="searchText"></param>
        /// <returns></returns>
        public System.Threading.Tasks.Task SearchAsyncAlgorithm(string searchText, object src)
        {
            // Cancels the pending search and waits for it so only the newest text is filtered. The
            // wait runs on the calling thread, at most about one 55 ms sleep step.
            if (_task != null)
            {
                _tokenSource.Cancel();
                try
                {
                    _task.Wait();
                }
                catch
                {
 
                }
            }

            _tokenSource = new CancellationTokenSource();
            // Must be called on the UI thread; the filter continuation runs there because
            // ICollectionView must be changed on its own thread.
            TaskScheduler guiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            TaskScheduler threadPoolTaskScheduler = TaskScheduler.Default;

            _task = System.Threading.Tasks.Task.Factory.StartNew(
                 () => DelaySearchByUserTyping(_tokenSource.Token), _tokenSource.Token, TaskCreationOptions.None, threadPoolTaskScheduler);

            // The continuation captures the field, not a local, so it reads whatever token source
            // is current when it runs.
            return _task.ContinueWith(
                 result => FilterAlgorithm(_tokenSource.Token, src, searchText),
                 _tokenSource.Token, TaskContinuationOptions.NotOnCanceled, guiTaskScheduler);
        }

        public ICollectionView FilteredViewCollection
        {
            get { return _filteredViewCollection; }
            set
            {
                _filteredViewCollection = value;
                RaisePropertyChanged("FilteredViewCollection");
            }
        }

        /// <summary>
        /// This methods just dealy user typing
        ///
        /// WHY. We do not want to do serach separatly for each key pressed.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void DelaySearchByUserTyping(CancellationToken cancellationToken)
        {
            try
            {
                // Sleeping in ten 55 ms steps lets a cancel end the delay within about one step
                // instead of the full 550 ms.
                for (int i = 0; i < 10; i++)
                {
                    Thread.Sleep(TIME_TO_DELAY / 10);
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (Exception)
            {
              //let it continue
            }
        }

        /// <summary>
        /// This method does the actual search for entities.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void FilterAlgorithm(CancellationToken cancellationToken, object source, string searchText)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(source);

            if (view == null)
            {
                return;
            }

            // Empty text clears the filter to show every item. A null text is not caught here and
            // throws at Contains.
            if (searchText == string.Empty)
            {
                view.Filter = null;                
                FilteredViewCollection = view;
                return;
            }

            // Stops here if newer typing came in after the delay.
            cancellationToken.ThrowIfCancellationRequested();

            bool isWildCard = false;
            if (searchText.Contains("*"))
            {
                // Same wrapping as Compare: "a*c" becomes "*a*c*", a match anywhere in the
                // property.
                searchText = string.Format("{0}{1}{2}", "*", searchText, "*");
                isWildCard = true;
            }

            try
            {
                // The filter runs once for each item when set, and again on each refresh.
                view.Filter = obj => IsNodeMatch(obj, searchText, isWildCard);
            }
            catch 
            {
            }

            FilteredViewCollection = view;
        }

        /// <summary>
        /// This method parse the INode to find if it matches with searchText.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private bool IsNodeMatch(object obj, string searchText, bool isWildCard)
        {
            bool isSearchResult = false;
            // Items that are not INode, or have no SearchProperties, are always hidden.
            var clientNode = obj as INode;

            if (clientNode != null && clientNode.SearchProperties != null)
            {
                if (isWildCard)
                {
                    isSearchResult = SearchWithWildCard(searchText, clientNode);
                }
                else
                {
                    isSearchResult = SearchWithoutWildCard(searchText, clientNode);
                }
            }

            return isSearchResult;
        }

        /// <summary>
        /// This method compares the search text with the INode search properties using the wildcard algorithm.
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="clientNode"></param>
        /// <returns></returns>
        private bool SearchWithWildCard(string searchText, INode clientNode)
        {
            int i;
            int length = clientNode.SearchProperties.Length;
            bool searchResult = false;
            // Pattern is built once per item; '*' becomes ".*" and the rest is literal.
            string wildCardString = "^" + Regex.Escape(searchText).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\^", ".^").Replace("\\^", ".#") + "$";
            for (i = 0; i < length; i++)
            {
                Regex regx = new Regex(wildCardString, RegexOptions.IgnoreCase);
                // A null property string throws inside the filter.
                if (regx.IsMatch(clientNode.SearchProperties[i]))
                {
                    searchResult = true;
                    break;
                }
            }

            // Reaching the end without a break means no property matched.
            if (i == length)
            {
                searchResult = false;
            }
            return searchResult;
        }

        /// <summary>
        /// This method does simple compare for search texts and INode search properties
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="clientNode"></param>
        /// <returns></returns>
        private bool SearchWithoutWildCard(string searchText, INode clientNode)
        {
            int i;
            int length = clientNode.SearchProperties.Length;
            bool searchResult = false;

            for (i = 0; i < length; i++)
            {
                // Case-insensitive substring test; any one property matching keeps the item.
                if (clientNode.SearchProperties[i].IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    searchResult = true;
                    break;
                }
            }

            if (i == length)
            {
                searchResult = false;
            }
            return searchResult;
        }
    }
}
