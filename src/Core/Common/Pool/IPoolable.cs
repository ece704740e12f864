namespace Melradex.Core.Common.Pool
{
    /// <summary>
    /// An object that a pool holds, described by a TPoolableDescriptor.
    /// </summary>
    public interface IPoolable<TPoolableDescriptor>
    {
    }
}
