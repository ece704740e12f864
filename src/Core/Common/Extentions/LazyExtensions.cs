using System.Threading.Tasks;

namespace Melradex.Core.Common.Extentions
{
    /// <summary>
    /// This class contains all extension methods for :   public sealed class Lazy&lt;T&gt;
    /// </summary>
    public static class LazyExtensions
    {
        /// <summary>
        /// This member creates an already "forced" Lazy&lt;T&gt;
        /// </summary>
        /// <typeparam name="T">The value-type that shall be encapsulated by the Lazy-class</typeparam>
        /// <param name="value">The forced value</param>
        /// <returns>The Lazy instance</returns>
        public static System.Lazy<T> Create<T>(T value)
        {
            // Passing false gives a Lazy without creation locking. That is harmless here because
            // the value is computed before the instance is returned.
            return new System.Lazy<T>(() => value, false).Force();
        }

        /// <summary>
        /// This extension-method forces a lazy-task to complete, if it is not already completed.
        /// </summary>
        /// <typeparam name="T">The value type of the Lazy</typeparam>
        /// <param name="lazy">A Lazy instance</param>
        /// <returns>The Lazy instance, for convenience</returns>
        public static System.Lazy<T> Force<T>(this System.Lazy<T> lazy)
        {
            //NOTE: The Force() methods purpose is to force the lazy variable,
            // by reading the value, without using the value.
            // The underscore can be read as "no variable" - this is a special
            // case of using the underscore character !

            // --------------------
            // ReSharper disable once UnusedVariable
            var _ = lazy.Value;

            // If the factory throws, the exception surfaces from reading Value above. Unless the
            // Lazy uses PublicationOnly, it is cached and rethrown on later reads.
            return lazy;
        }

        /// <summary>
        /// This method provides a task that returns the value, of the lazy parameter
        /// </summary>
        /// <typeparam name="T">The type of the lazy</typeparam>
        /// <param name="lazy">The lazy instance</param>
        /// <returns>The task object</returns>
        public static Task<T> GetValueAsync<T>(this System.Lazy<T> lazy)
        {
            // Runs on the thread pool. A factory exception faults the task instead of being thrown
            // here, and an already computed value is returned without running the factory again.
            return Task<T>.Factory.StartNew(() => lazy.Value);
        }
    }
}
