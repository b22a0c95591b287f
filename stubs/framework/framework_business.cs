// Stand-in for the maker's framework (framework_business): only the members the project calls.
namespace framework_business
{
    public interface ISurfaceBase
    {
        void ReloadControl(oSurfaceItem surfaceItem, bool alternateView, bool readOnly, bool isNew);
        void SaveControl(bool alternateView, bool readOnly, bool isNew);
    }

    public interface ISurfaceControlBase
    {
        void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false);
        void SaveControlData(ref oSurfaceFieldData surfaceFieldData);
    }

    public class oSurfaceFieldData
    {
        public int surfaceId { get; set; }
        public int surfaceItemId { get; set; }
        public int surfaceFieldID { get; set; }
    }

    public class oSurfaceField
    {
        public int recId { get; set; }
    }

    public class oSurfaceItem
    {
        public int recId { get; set; }
    }

    public class oDynamicParam
    {
        public string paramName { get; set; }
        public object paramValue { get; set; }
    }
}
