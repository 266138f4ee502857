using System;
using System.Collections.Generic;
using System.ComponentModel;
using QuintEngine.Objects;
using QuintInterfaces;

namespace QuintGUI.Objects
{
    /// <summary>
    /// One part of the model in the object list: the values of its settings node and the engine mesh
    /// that shows it. A change that the engine shows is written to the mesh and redrawn.
    /// </summary>
    public class IObject : INotifyPropertyChanged, IDisposable
    {
        private IQuintEngine engine;
        private Mesh visual;
        private int position, rLayer;
        private bool showDescriptions;
        private string groupName, visibleName, id;

        /// <summary>
        /// A mesh that no settings node matches keeps its group name as ID and visible name.
        /// </summary>
        public IObject(ref IQuintEngine engine, Mesh visual)
        {
            this.engine = engine;
            this.visual = visual;
            this.Descriptions = new List<string>();
            this.id = visual.g;
            this.visibleName = visual.g;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed(string property, bool redraw)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
            if (redraw) engine.ForceInvalidate();
        }

        public int Position { get { return position; } set { position = value; Changed("Position", false); } }
        public int RLayer { get { return rLayer; } set { rLayer = value; Changed("RLayer", false); } }
        public List<string> Descriptions { get; private set; }
        public bool ShowDescriptions { get { return showDescriptions; } set { showDescriptions = value; Changed("ShowDescriptions", false); } }
        public string GroupName { get { return groupName; } set { groupName = value; Changed("GroupName", false); } }
        public string VisibleName { get { return visibleName; } set { visibleName = value; Changed("VisibleName", false); } }
        public string ID { get { return id; } set { id = value; Changed("ID", false); } }

        public Mesh Visual { get { return visual; } }
        public bool Hidden { get { return visual.Hidden; } set { visual.Hidden = value; Changed("Hidden", true); } }
        public bool UseTextures { get { return visual.useTextures; } set { visual.useTextures = value; Changed("UseTextures", true); } }

        /// <summary>0 to 100 over the mesh's transparency of 0 to 1.</summary>
        public int Transparency
        {
            get { return (int)Math.Round(visual.Transparency * 100); }
            set { visual.Transparency = value / 100f; Changed("Transparency", true); }
        }

        public float[] Ambient { get { return visual.Ambient; } set { visual.Ambient = value; Changed("Ambient", true); } }
        public float[] ShowAmbient { get { return visual.ShowAmbient; } set { visual.ShowAmbient = value; Changed("ShowAmbient", true); } }
        public float[] Specular { get { return visual.Specular; } set { visual.Specular = value; Changed("Specular", true); } }

        public void Centerize()
        {
            engine.SetCenter(visual);
        }

        /// <summary>Switches the flicker of this part alone, in the mesh's flicker colour.</summary>
        public void Flicker()
        {
            engine.SetFlickering(visual, visual.FAmbient, visual.FTransparency, 0);
        }

        public void Dispose()
        {
            PropertyChanged = null;
            GC.SuppressFinalize(this);
        }
    }
}
