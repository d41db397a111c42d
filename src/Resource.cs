namespace JalleRex
{
    /// <summary>
    /// Exposes the generated resource IDs as Resource.Layout and Resource.Id.
    /// </summary>
    public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
