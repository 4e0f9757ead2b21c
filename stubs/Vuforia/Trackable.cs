// Stand-in for the Vuforia AR engine's trackables (Trackable, ImageTarget, CylinderTarget; plain; see README).
namespace Vuforia
{
    /// <summary>A target of a data set.</summary>
    public interface Trackable
    {
        int ID { get; }

        string Name { get; }
    }

    public interface ImageTarget : Trackable
    {
        bool StartExtendedTracking();

        bool StopExtendedTracking();
    }

    public interface CylinderTarget : Trackable
    {
        bool StartExtendedTracking();

        bool StopExtendedTracking();
    }

    /// <summary>A target read from a data set's XML; it only keeps its state.</summary>
    internal abstract class TargetImpl : Trackable
    {
        private static int nextId = 1;

        protected TargetImpl(string name, DataSet dataSet)
        {
            ID = nextId++;
            Name = name;
            DataSet = dataSet;
        }

        public int ID { get; private set; }

        public string Name { get; private set; }

        internal DataSet DataSet { get; private set; }

        internal bool ExtendedTracking { get; private set; }

        public bool StartExtendedTracking()
        {
            ExtendedTracking = true;
            return true;
        }

        public bool StopExtendedTracking()
        {
            ExtendedTracking = false;
            return true;
        }
    }

    internal class ImageTargetImpl : TargetImpl, ImageTarget
    {
        internal ImageTargetImpl(string name, DataSet dataSet) : base(name, dataSet)
        {
        }
    }

    internal class CylinderTargetImpl : TargetImpl, CylinderTarget
    {
        internal CylinderTargetImpl(string name, DataSet dataSet) : base(name, dataSet)
        {
        }
    }
}
