namespace Melradex.Core.Common.MVVM
{
    /// <summary>
    /// A node that the search filter can match: by any of its search properties.
    /// </summary>
    public interface INode
    {
        string[] SearchProperties { get; }
    }
}
