// The other half of Chart2DViewModel: the "data has gaps" check that Chart2DControl listens for.
namespace ORV.Controls
{
    public partial class Chart2DViewModel
    {
        /// <summary>Raised when the selected data changes; true when the gap message is due.</summary>
        public bool CheckShowMessageHollowData
        {
            get { return IsSelectedDataContainsHollow && !IsDisabledMessage2DHollowData; }
        }
    }
}
