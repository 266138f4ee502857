/*
 * Exercises the engine through the IQuintEngine wrapper: zoom, scale, rotation and pan limits,
 * per-object property changes, the flicker list and its timer, animated and immediate centring,
 * therapy colour screens, screenshots and info lines, the list-item view model, and the zoom
 * slider. Each test gets a fresh 40 by 30 engine holding three one-triangle meshes, which the
 * constructor links to a new wrapper and Dispose releases through that wrapper. Most checks read
 * the engine's own state after a wrapper call, so they pin down how each wrapper method maps onto
 * the engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using QuintEngine.Objects;
using QuintInterfaces;
using Xunit;

namespace Quint.Tests
{
    /// <summary>
    /// Drives a real engine control through IQuintEngine, as the main window and the COM server do.
    /// </summary>
    public class EngineTests : IDisposable
    {
        readonly QuintEngine.QuintEngine engine;
        readonly IQuintEngine iengine = new IQuintEngine();
        /// <summary>
        /// Holds, in order, the values the engine reports through its callback with code 11; the
        /// constructor's lambda drops every other code.
        /// </summary>
        readonly List<float> zoomCallbacks = new List<float>();
        readonly Mesh skull, heart, liver;

        public EngineTests()
        {
            engine = new QuintEngine.QuintEngine((value, code) => { if (code == 11) zoomCallbacks.Add(value); });
            // The screenshot test expects exactly this size back, and the pixels it samples, such
            // as (30, 25), must lie inside it.
            engine.Size = new Size(40, 30);
            // Every wrapper call in the tests depends on this link succeeding.
            Assert.True(iengine.LinkEngine(ref engine));
            // Bounds: skull x 0 to 0.2 and y 1.5 to 1.7; heart x 0.1 to 0.2, y 1.2 to 1.3 and z
            // 0.1 to 0.2; liver x -0.3 to -0.1 and y 1 to 1.2. The IDs are lower case, while the
            // tests look them up in other cases.
            skull = Part("skull", 0, 1.5f, 0, 0.2f);
            heart = Part("heart", 0.1f, 1.2f, 0.1f, 0.1f);
            liver = Part("liver", -0.3f, 1f, 0, 0.2f);
            engine.Objects.AddRange(new[] { skull, heart, liver });
        }

        public void Dispose()
        {
            iengine.Dispose();
        }

        /// <summary>A prepared triangle with its own material.</summary>
        static Mesh Part(string id, float x, float y, float z, float size)
        {
            // The corners are (x, y, z), (x + size, y, z) and (x, y + size, z + size), so the
            // bounds run from x, y, z up to that value plus size on every axis, and every normal
            // points along +x. The material's three-component colours are what SetDefaultMaterials
            // later restores, with 1 appended.
            Mesh m = new Mesh();
            m.g = id;
            m.material = new Material { Ambient = new[] { 0.8f, 0.2f, 0.1f }, Diffuse = new[] { 0.5f, 0.5f, 0.5f }, Specular = new[] { 0.3f, 0.3f, 0.3f } };
            Face f = new Face();
            f.vertices.AddRange(new[] { new Vector3(x, y, z), new Vector3(x + size, y, z), new Vector3(x, y + size, z + size) });
            f.normals.AddRange(new[] { new Vector3(1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 0) });
            m.faces.Add(f);
            m.Prepare();
            return m;
        }

        /// <summary>Waits until done or the time is up.</summary>
        static void WaitUntil(Func<bool> done, int milliseconds = 5000)
        {
            // Polls every 10 ms and returns quietly on timeout, which leaves the caller's next
            // assertion to report the failure; when done is always false, it simply waits the full
            // time.
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < milliseconds)
                System.Threading.Thread.Sleep(10);
        }

        static void AssertCentredOn(QuintEngine.Scene scene, Mesh m)
        {
            // Each axis of the centre is compared to four decimal places, and the pan origin must
            // be back at zero as well.
            Assert.Equal(m.Center[0], scene.CenterX, 4);
            Assert.Equal(m.Center[1], scene.CenterY, 4);
            Assert.Equal(m.Center[2], scene.CenterZ, 4);
            foreach (float o in scene.Origin) Assert.Equal(0f, o, 4);
        }

        [Fact]
        public void SceneControlZoomsScalesRotatesPansAndResets()
        {
            ISceneControl sc = iengine.SceneControl;
            QuintEngine.Scene scene = engine.EScene;

            // ZoomIn lowers the zoom by 1 and ZoomOut raises it by 1, so three in and one out end
            // at -2. Twenty more steps in stop at -10 and twenty steps out stop at 0, so the zoom
            // is clamped to the range -10 to 0.
            sc.ZoomIn(); sc.ZoomIn(); sc.ZoomIn(); sc.ZoomOut();
            Assert.Equal(-2f, sc.Zoom);
            for (int i = 0; i < 20; i++) sc.ZoomIn();
            Assert.Equal(-10f, sc.Zoom);
            for (int i = 0; i < 20; i++) sc.ZoomOut();
            Assert.Equal(0f, sc.Zoom);
            sc.Zoom = -4;
            Assert.Equal(-4f, scene.Zoom);

            sc.ScaleOut(); sc.ScaleOut(); sc.ScaleIn();
            Assert.Equal(2f, scene.GlobalScale);

            // With a default step of 5, RotateLeft gives -5 and RotateRight(30) adds 30, so Y is
            // 25; RotateUp(10) takes 10 off X and RotateDown adds 5, so X is -5.
            sc.RotateLeft(); sc.RotateRight(30);
            sc.RotateUp(10); sc.RotateDown();
            Assert.Equal(25f, scene.RotationY);
            Assert.Equal(-5f, scene.RotationX);

            // The default pan step is 0.1: -0.1 + 2 = 1.9 along x, and 1 - 0.1 = 0.9 along y.
            sc.PanLeft(); sc.PanRight(2); sc.PanUp(1); sc.PanDown();
            Assert.Equal(1.9f, scene.Origin[0], 5);
            Assert.Equal(0.9f, scene.Origin[1], 5);

            bool perspective = scene.Perspective;
            sc.Perspective();
            Assert.Equal(!perspective, scene.Perspective);

            // ResetView clears zoom, rotation, scale and pan and recentres on all the objects, but
            // it keeps the perspective setting that was toggled above.
            sc.ResetView();
            Assert.Equal(new[] { 0f, 0f, 0f, 1f }, new[] { scene.Zoom, scene.RotationX, scene.RotationY, scene.GlobalScale });
            Assert.Equal(new float[3], scene.Origin);
            // The middle of all objects: x from -0.3 to 0.2, y from 1 to 1.7, z from 0 to 0.2.
            Assert.Equal(-0.05f, scene.CenterX, 5);
            Assert.Equal(1.35f, scene.CenterY, 5);
            Assert.Equal(0.1f, scene.CenterZ, 5);
            // Across the whole sequence only one code-11 report arrives, carrying 0; the zoom
            // steps and the direct assignment add none.
            Assert.Equal(new[] { 0f }, zoomCallbacks);
            Assert.Equal(!perspective, scene.Perspective);
        }

        [Fact]
        public void SendObjectChangesOnlyWhatItIsGivenAndDefaultsComeBack()
        {
            // The original arrays are kept so the test can check by reference that nothing was
            // replaced.
            float[] ambient = skull.Ambient, specular = skull.Specular;
            // A first component of -1 in a colour, and -1 for transparency or visibility, mean
            // that the value is left unchanged; the lookup also ignores case, since SKULL reaches
            // the lower-case skull.
            IChangedParams keep = new IChangedParams { ambient = new[] { -1f, 0, 0 }, specular = new[] { -1f, 0, 0 }, transparency = -1, visible = -1 };
            iengine.SendObject("SKULL", keep);
            Assert.Same(ambient, skull.Ambient);
            Assert.Same(specular, skull.Specular);
            Assert.Equal(0f, skull.Transparency);
            Assert.False(skull.Hidden);

            // visible 0 hides the mesh and 1 shows it again; outside flickering, the new ambient
            // colour is also what ShowAmbient holds.
            IChangedParams change = new IChangedParams { ambient = new[] { 0.1f, 0.2f, 0.3f }, specular = new[] { 0.4f, 0.5f, 0.6f }, transparency = 0.5f, visible = 0 };
            iengine.SendObject("skull", change);
            Assert.Equal(change.ambient, skull.Ambient);
            Assert.Equal(change.ambient, skull.ShowAmbient);
            Assert.Equal(change.specular, skull.Specular);
            Assert.Equal(0.5f, skull.Transparency);
            Assert.True(skull.Hidden);
            iengine.SendObject("Skull", new IChangedParams { ambient = keep.ambient, specular = keep.specular, transparency = -1, visible = 1 });
            Assert.False(skull.Hidden);
            // The skull is hidden again so that SetDefaultProperties below has something to show.
            iengine.SendObject("skull", change);
            // Parameters with the same values are equal, unset ones too.
            IChangedParams copy = new IChangedParams { ambient = new[] { 0.1f, 0.2f, 0.3f }, specular = new[] { 0.4f, 0.5f, 0.6f }, transparency = 0.5f, visible = 0 };
            Assert.True(change.Equals(copy));
            Assert.Equal(change.GetHashCode(), copy.GetHashCode());
            Assert.False(change.Equals(keep));
            // Two parameter sets with nothing set, whose arrays are null, also compare equal.
            Assert.True(new IChangedParams().Equals(new IChangedParams()));

            // SetGlobalTransparency overwrites every mesh's transparency, including the one set
            // for a single object above.
            iengine.SetGlobalTransparency(0.3f);
            Assert.All(engine.Objects, m => Assert.Equal(0.3f, m.Transparency));

            // SetDefaultProperties resets transparency to 0 and shows every mesh but leaves the
            // colours sent above; only SetDefaultMaterials puts the material colours back, with 1
            // appended as the fourth component.
            iengine.SetDefaultProperties();
            Assert.All(engine.Objects, m => Assert.Equal(0f, m.Transparency));
            Assert.False(skull.Hidden);
            Assert.Equal(change.ambient, skull.Ambient);
            iengine.SetDefaultMaterials();
            Assert.Equal(new[] { 0.8f, 0.2f, 0.1f, 1f }, skull.Ambient);
            Assert.Equal(new[] { 0.3f, 0.3f, 0.3f, 1f }, skull.Specular);
            Assert.Equal(skull.Ambient, skull.ShowAmbient);
        }

        [Fact]
        public void FlickerSetFollowsAddRemoveAndClear()
        {
            // In the flicker colour a -1 takes that channel from the mesh's own ambient, so
            // FAmbient becomes 1, the skull's green, 0, 0. While the mesh flickers, ShowAmbient is
            // the FAmbient array itself, and the first entry in the list starts the flicker timer.
            iengine.Flicker_AddID("SKULL", new[] { 1f, -1f, 0f, 0f }, 0.5f, 0);
            Assert.True(iengine.Flicker_ContainsID("skull"));
            Assert.Equal(new[] { 1f, skull.Ambient[1], 0f, 0f }, skull.FAmbient);
            Assert.Same(skull.FAmbient, skull.ShowAmbient);
            Assert.Equal(0.5f, skull.FTransparency);
            Assert.True(engine.currentTTimer.Enabled);

            iengine.Flicker_AddID("heart", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            // engine.current keeps its entries in the order they were added.
            Assert.Equal(new[] { skull, heart }, engine.current);
            // Adding a flickering object again takes it out.
            iengine.Flicker_AddID("skull", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            Assert.Equal(new[] { heart }, engine.current);
            Assert.Same(skull.Ambient, skull.ShowAmbient);
            Assert.False(iengine.Flicker_ContainsID("skull"));

            // SetFlickering keeps one object only; a second call on it switches it off.
            iengine.SetFlickering(liver, new[] { 0f, 1f, 0f, 0f }, 0, 0);
            Assert.Equal(new[] { liver }, engine.current);
            // The heart was dropped from the list, and its ShowAmbient points back at its own
            // ambient array.
            Assert.Same(heart.Ambient, heart.ShowAmbient);
            iengine.SetFlickering(liver, new[] { 0f, 1f, 0f, 0f }, 0, 0);
            Assert.Empty(engine.current);
            // Once the list is empty, the timer is stopped.
            Assert.False(engine.currentTTimer.Enabled);

            iengine.Flicker_AddID("heart", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            // SuspendTimers stops the running flicker timer, and RestoreTimers starts it again.
            iengine.SuspendTimers();
            Assert.False(engine.currentTTimer.Enabled);
            iengine.RestoreTimers();
            Assert.True(engine.currentTTimer.Enabled);

            // Removing an unknown ID does nothing. Removal also ignores case, and taking out the
            // last entry stops the timer and clears that mesh's flicker state.
            iengine.Flicker_RemoveID("nothing");
            iengine.Flicker_RemoveID("Heart");
            Assert.Empty(engine.current);
            Assert.False(heart.IsFlickerState);
            Assert.False(engine.currentTTimer.Enabled);
            // Restoring a timer that was stopped when suspended leaves it stopped.
            iengine.SuspendTimers();
            iengine.RestoreTimers();
            Assert.False(engine.currentTTimer.Enabled);

            iengine.Flicker_AddID("heart", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            iengine.Flicker_AddID("liver", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            // ClearList empties the list and restores each mesh's ShowAmbient and flicker state.
            iengine.Flicker_ClearList();
            Assert.Empty(engine.current);
            Assert.All(new[] { heart, liver }, m => { Assert.Same(m.Ambient, m.ShowAmbient); Assert.False(m.IsFlickerState); });

            // Mode 1 selects Transparency; after 7 the mode still reads Transparency, and 0
            // selects Hightlight.
            iengine.SetFlickerMode(1);
            Assert.Equal(QuintEngine.FlickerMode.Transparency, engine.FlickerMode_);
            iengine.SetFlickerMode(7);
            Assert.Equal(QuintEngine.FlickerMode.Transparency, engine.FlickerMode_);
            iengine.SetFlickerMode(0);
            Assert.Equal(QuintEngine.FlickerMode.Hightlight, engine.FlickerMode_);
        }

        [Fact]
        public void CentringEndsOnTheMeshWithTheOriginAtZero()
        {
            // The animation worker reports completion to the thread pool here, not to a message
            // loop that nothing runs in the test.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Panning away from zero first means the centring must also bring the origin back.
            iengine.SceneControl.PanRight(2.4f);
            iengine.SceneControl.PanUp(1.2f);
            // SetCenterImmediate moves the view in one step and finds the mesh by name in any
            // case.
            iengine.SetCenterImmediate("Heart");
            AssertCentredOn(engine.EScene, heart);
            Assert.Equal(1.3f, engine.EScene.perspectiveDiff, 5);

            iengine.SceneControl.PanRight(2.4f);
            // SetCenter with a mesh starts an animation on a worker, and the call returns before
            // the view has moved.
            iengine.SetCenter(liver);
            // A request while the animation runs is dropped.
            iengine.SetCenter("skull");
            // The liver's centre x is -0.2, halfway between -0.3 and -0.1; the wait polls for it
            // for up to the default 5 seconds.
            WaitUntil(() => Math.Abs(engine.EScene.CenterX - liver.Center[0]) < 1e-4);
            // Lets the worker finish its last step and complete.
            WaitUntil(() => false, 300);
            AssertCentredOn(engine.EScene, liver);

            iengine.SceneControl.PanLeft(1.2f);
            // This request is accepted because the previous animation has completed. The wait
            // needs both the skull's centre y, 1.6, and the x pan back at zero.
            iengine.SetCenter("SKULL");
            WaitUntil(() => Math.Abs(engine.EScene.CenterY - skull.Center[1]) < 1e-4 && Math.Abs(engine.EScene.Origin[0]) < 1e-4);
            AssertCentredOn(engine.EScene, skull);
        }

        [Fact]
        public void TherapyShowsItsColoursInTurnAndResetsTheView()
        {
            // The background colour set here is what StopTherapy must bring back at the end.
            iengine.SceneSettings.ChangeBGColor(Color.FromArgb(10, 20, 30));
            iengine.SceneControl.ZoomIn();

            // StartTherapy resets the zoom to 0 and fills the view with its first colour, pure red
            // at pixel (5, 5); one step with a presentation update shows the next colour, pure
            // green.
            iengine.StartTherapy();
            Assert.Equal(0f, engine.EScene.Zoom);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), engine.Screenshot().GetPixel(5, 5).ToArgb());
            iengine.StepTherapy(true);
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), engine.Screenshot().GetPixel(5, 5).ToArgb());

            // Float colour channels are scaled by 255, so 0.2, 0.4 and 0.6 become 51, 102 and 153.
            iengine.StartTherapy(0.2f, 0.4f, 0.6f, 1, 1, 1, 0, 0, 0, 1, 0, 1);
            Assert.Equal(Color.FromArgb(51, 102, 153).ToArgb(), engine.Screenshot().GetPixel(5, 5).ToArgb());
            // After four steps without a presentation update, the pixel still shows the first
            // colour.
            for (int i = 0; i < 4; i++) iengine.StepTherapy(false);
            Assert.Equal(Color.FromArgb(51, 102, 153).ToArgb(), engine.Screenshot().GetPixel(5, 5).ToArgb());

            // The zoom added during therapy is undone by StopTherapy, which also restores the
            // background colour.
            iengine.SceneControl.ZoomIn();
            iengine.StopTherapy();
            Assert.Equal(0f, engine.EScene.Zoom);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), engine.Screenshot().GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void ScreenshotShowsTheBackgroundAndInfoLinesAreReplaced()
        {
            iengine.SceneSettings.ChangeBGColor(Color.FromArgb(200, 40, 90));
            // NewDir's result is joined directly to the file name, so it ends with a separator.
            string file = TestFiles.NewDir() + "shot.jpg";
            iengine.SaveScreenshot(file);

            using (Bitmap shot = new Bitmap(file))
            {
                // The file must really be a JPEG. JPEG is lossy, so the background pixel is
                // checked to within 10 of 200, 40 and 90.
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, shot.RawFormat.Guid);
                Assert.Equal(new Size(40, 30), shot.Size);
                Color c = shot.GetPixel(30, 25);
                Assert.InRange(c.R, 190, 210);
                Assert.InRange(c.G, 30, 50);
                Assert.InRange(c.B, 80, 100);
            }

            // A second SetPatientInfo replaces the earlier lines rather than adding to them.
            iengine.SetPatientInfo(new List<string> { "Patient: A", "Born: 1960" });
            iengine.SetPatientInfo(new List<string> { "Loading model" });
            Assert.Equal(new[] { "Loading model" }, engine.Info);
        }

        [Fact]
        public void ListItemWritesItsMeshAndFlickersItAlone()
        {
            // IObject takes the wrapper by ref, and a readonly field cannot be passed by ref
            // outside the constructor, so a local copy is used.
            IQuintEngine linked = iengine;
            QuintGUI.Objects.IObject item = new QuintGUI.Objects.IObject(ref linked, heart);
            List<string> changed = new List<string>();
            item.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // A mesh without a settings node is listed under its own name.
            Assert.Equal("heart", item.ID);
            Assert.Equal("heart", item.VisibleName);
            // Transparency on the list item is a percentage: 60 is written to the mesh as 0.6 and
            // reads back as 60.
            item.Transparency = 60;
            Assert.Equal(0.6f, heart.Transparency, 5);
            Assert.Equal(60, item.Transparency);
            item.Hidden = true;
            Assert.True(heart.Hidden);
            // Each setter raises PropertyChanged once with its own property name, in the order the
            // properties were set.
            Assert.Equal(new[] { "Transparency", "Hidden" }, changed);

            // The skull flickers first, so the check below shows that the item's Flicker drops the
            // other entries.
            iengine.Flicker_AddID("skull", new[] { 0f, 0f, 1f, 0f }, 0, 0);
            // As in Flicker_AddID's colour, a -1 channel takes its value from the mesh's ambient
            // colour.
            heart.FAmbient = new[] { 0.5f, -1f, 1f, 1f };
            item.Flicker();
            Assert.Equal(new[] { heart }, engine.current);
            Assert.Equal(new[] { 0.5f, heart.Ambient[1], 1f, 1f }, heart.ShowAmbient);
            // A second Flicker on the same item switches it off and empties the list.
            item.Flicker();
            Assert.Empty(engine.current);
        }

        [Fact]
        public void SliderZoomReadsBackTheValueSet()
        {
            // The slider runs from 0 to 100 over zoom 0 to -10, so 50 maps to -5 and 100 to -10,
            // and reading it back gives the slider value again.
            iengine.SliderZoom = 50;
            Assert.Equal(-5f, engine.EScene.Zoom);
            Assert.Equal(50f, iengine.SliderZoom, 4);
            iengine.SliderZoom = 100;
            Assert.Equal(-10f, engine.EScene.Zoom);
            Assert.Equal(100f, iengine.SliderZoom, 4);
        }
    }
}
