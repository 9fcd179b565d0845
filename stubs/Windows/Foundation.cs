// Stand-in for the Windows Runtime types of Windows.Foundation that the helper uses: ValueSet and TypedEventHandler.
using System.Collections.Generic;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    // A missing key throws KeyNotFoundException, as in the real ValueSet.
    public class ValueSet : Dictionary<string, object>
    {
    }
}
