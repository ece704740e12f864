namespace Melradex.Core.Common.Pool
{
    /// <summary>
    /// Pairs a poolable with a count of its current users; this type never changes the count
    /// itself, so callers raise and lower it.
    /// </summary>
    internal class ReferenceCountPoolItemPair<TPoolableDescriptor>
    {
        #region Variables

        /// <summary>
        /// Gets or sets a value indicating the reference count of poolable object.
        /// </summary>
        public int ReferenceCount { get; set; }

        /// <summary>
        /// Gets the reference of <see cref="IPoolable{TPoolableDescriptor}"/>.
        /// </summary>
        public IPoolable<TPoolableDescriptor> Poolable
        {
            get { return this.poolable; }
        }

        /// <summary>
        /// Holds the reference of the poolable object.
        /// </summary>
        private readonly IPoolable<TPoolableDescriptor> poolable;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceCountPoolItemPair{TPoolableDescriptor}"/> class.
        /// </summary>
        /// <param name="poolable">A reference of poolable object.</param>
        public ReferenceCountPoolItemPair(IPoolable<TPoolableDescriptor> poolable)
        {
            // A new entry starts with no users.
            this.ReferenceCount = 0;
            this.poolable = poolable;
        }
        #endregion
    }
}
