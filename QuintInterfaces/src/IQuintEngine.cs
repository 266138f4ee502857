/*
 * Wraps one QuintEngine instance so that callers drive it through a single object. LinkEngine must
 * run first: it stores the engine and builds the ISceneControl and IViewSettings wrappers, which
 * share that same instance, and most other members read engine3D. The centring methods record the
 * scene's current centre and origin in fields, then either jump at once or hand the mesh to a
 * BackgroundWorker, which steps the centre toward the mesh and the origin toward zero, redrawing
 * after each step. The flicker methods add meshes to the engine's `current` list and remove them,
 * switching each mesh's flicker flag, its shown ambient colour and the engine's flicker timer. The
 * rest passes therapy, material, blend, light, zoom and screenshot calls to the engine.
 */
using System;
using System.Collections.Generic;
using QuintEngine;
using System.Windows.Forms;
using QuintEngine.Objects;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace QuintInterfaces
{
    /// <summary>
    /// QUINT ENGINE INTERFACE
    /// It's like a pluggin to manage QuintEngine without interacting with it.
    /// </summary>
    public class IQuintEngine : IDisposable
    {

        /// <summary>
        /// Null until LinkEngine assigns it, so members that read it must not run before linking.
        /// </summary>
        private QuintEngine.QuintEngine engine3D;
        ISceneControl _sceneControl;
        IViewSettings _viewSettings;

        #region Declarations
        /// <summary>
        /// SuspendTimers records whether the engine's timer was running, so that RestoreTimers
        /// starts it again only in that case.
        /// </summary>
        int currTimerState = 0; // 0-stopped, 1-started

        /// <summary>
        /// The centring animation runs `frames` steps, so 25 steps at a 1000/25 = 40 ms sleep take
        /// about one second; framesDone counts the steps done and is reset only when the worker
        /// completes.
        /// </summary>
        int framesDone = 0, frames = 25; //frames done
        /// <summary>
        /// Start values captured by the SetCenter methods. The worker divides the distance from
        /// these values by `frames` at every step, so they must stay fixed while a run is in
        /// progress.
        /// </summary>
        float cX, cY, cZ, oX, oY, oZ; //center and origin
        /// <summary>
        /// Copies written by SaveCenter and read back by LoadCenter.
        /// </summary>
        float scX, scY, scZ, soX, soY, soZ; //saved center and origin
        BackgroundWorker bgWorker = new BackgroundWorker();

        #endregion

        public IQuintEngine()
        {
            //Initialize the AnimatorWorker
            this.bgWorker.WorkerReportsProgress = false;
            // A run cannot be cancelled once started, so every centring call first checks IsBusy
            // and ignores the request while a run is in progress.
            this.bgWorker.WorkerSupportsCancellation = false;
            this.bgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
        }


        /// <summary>
        /// A second call before RestoreTimers sees the timer already stopped and records 0.
        /// RestoreTimers then leaves the timer off.
        /// </summary>
        public void SuspendTimers()
        {
            if (this.engine3D.currentTTimer.Enabled) currTimerState = 1;
            else currTimerState = 0;
            this.engine3D.currentTTimer.Stop();
        }

        public void RestoreTimers()
        {
            if (currTimerState == 1)
                this.engine3D.currentTTimer.Start();
        }



        /// <summary> AnimatorWorker </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Resetting the counter here, not in DoWork, lets the next RunWorkerAsync start a
            // fresh run of `frames` steps.
            this.framesDone = 0;
        }

        /// <summary> AnimatorWorker </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread and changes EScene from there; a 25-frame run takes about
            // a second.
            while (this.framesDone < this.frames)
            {
                // Each step moves the centre by 1/frames of the distance captured at start; after
                // 25 steps, a centre at 0 heading to a mesh centre at 50 has moved 2 per step and
                // reaches 50.
                this.engine3D.EScene.CenterX += ((e.Argument as Mesh).Center[0] - cX) / frames;
                this.engine3D.EScene.CenterY += ((e.Argument as Mesh).Center[1] - cY) / frames;
                this.engine3D.EScene.CenterZ += ((e.Argument as Mesh).Center[2] - cZ) / frames;
                // The origin loses 1/frames of its starting value per step, so it reaches zero
                // after `frames` steps.
                this.engine3D.EScene.Origin[0] -= oX / frames;
                this.engine3D.EScene.Origin[1] -= oY / frames;
                this.engine3D.EScene.Origin[2] -= oZ / frames;
                // Redrawing after each step shows the intermediate positions, not just the final
                // one.
                this.engine3D.Invalidate();
                System.Threading.Thread.Sleep(1000 / frames);
                framesDone++;
            }
        }
        #region ///////////SET PATIENT INFO///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Clearing first replaces the engine's info lines instead of adding to the previous
        /// patient's lines.
        /// </summary>
        public void SetPatientInfo(List<string> infos)
        {
            this.engine3D.Info.Clear();
            this.engine3D.Info.AddRange(infos);
        }
        #endregion ///////////SET PATIENT INFO///////////////////////////////////////////////////////////////////////////////

        #region ///////////INITIALIZE////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// The engine is stored by reference, and both wrappers are built on the stored field, so
        /// all three objects work on the same engine. On an exception a message box is shown and
        /// false is returned, and the wrapper fields may then be left unset.
        /// </summary>
        public bool LinkEngine(ref QuintEngine.QuintEngine engine)
        {
            try
            {
                this.engine3D = engine;
                this._sceneControl = new ISceneControl(ref this.engine3D);
                this._viewSettings = new IViewSettings(ref this.engine3D);
                return true;
            }
            catch
            {
                MessageBox.Show("Error in engine linking", "Fatal error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion ///////////INITIALIZE////////////////////////////////////////////////////////////////////////////////////


        #region ///////////GET INTERFACES/////////////////////////////////////////////////////////////////////////////////
        public ISceneControl SceneControl { get { return _sceneControl; } }
        public IViewSettings SceneSettings { get { return _viewSettings; } }
        #endregion ///////////GET INTERFACES/////////////////////////////////////////////////////////////////////////////////

        #region ///////////DISPLAY///////////////////////////////////////////////////////////////////////////////////////
        public void ForceInvalidate()
        {
            this.engine3D.Invalidate();
        }
        #endregion ///////////DISPLAY///////////////////////////////////////////////////////////////////////////////////////


        #region ///////////SET FLICKER MODES/////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 0 selects highlight and 1 selects transparency; any other value leaves the current mode
        /// unchanged.
        /// </summary>
        public void SetFlickerMode(int mode)
        {
            switch (mode)
            {
                case 0: this.engine3D.FlickerMode_ = FlickerMode.Hightlight; break;
                case 1: this.engine3D.FlickerMode_ = FlickerMode.Transparency; break;
            }
        }
        #endregion ///////////SET FLICKER MODES/////////////////////////////////////////////////////////////////////////////



        #region ///////////CENTER OBJECT BY ITS CENTER///////////////////////////////////////////////////////////////////
        /// <summary>
        /// Ignored while a run is in progress. perspectiveDiff becomes the largest absolute extent:
        /// maxX -30, maxY 10 and maxZ 20 give 30.
        /// </summary>
        public void SetCenter(Mesh visual)
        {
            if (!this.bgWorker.IsBusy)
            {
                this.engine3D.EScene.perspectiveDiff = Math.Max(Math.Max(Math.Abs(visual.maxX), Math.Abs(visual.maxY)), Math.Abs(visual.maxZ));
                cX = this.engine3D.EScene.CenterX;
                cY = this.engine3D.EScene.CenterY;
                cZ = this.engine3D.EScene.CenterZ;
                oX = this.engine3D.EScene.Origin[0];
                oY = this.engine3D.EScene.Origin[1];
                oZ = this.engine3D.EScene.Origin[2];
                // The mesh travels as the worker's Argument, and DoWork casts it back to Mesh at
                // each step.
                this.bgWorker.RunWorkerAsync(visual);
            }
        }

        /// <summary>
        /// The ID is matched against each mesh's g with case ignored, and the lookup runs even when
        /// the worker is busy. Find returns null when nothing matches.
        /// </summary>
        public void SetCenterImmediate(string ID)
        {
            Mesh m = this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); });
            if (!this.bgWorker.IsBusy)
            {
                this.engine3D.EScene.perspectiveDiff = Math.Max(Math.Max(Math.Abs(m.maxX), Math.Abs(m.maxY)), Math.Abs(m.maxZ));
                cX = this.engine3D.EScene.CenterX;
                cY = this.engine3D.EScene.CenterY;
                cZ = this.engine3D.EScene.CenterZ;
                oX = this.engine3D.EScene.Origin[0];
                oY = this.engine3D.EScene.Origin[1];
                oZ = this.engine3D.EScene.Origin[2];
                // Adding (mesh centre − current centre) to the current centre lands exactly on the
                // mesh centre in one step: centre 10 and mesh 50 give 10 + 40 = 50.
                this.engine3D.EScene.CenterX += m.Center[0] - cX;
                this.engine3D.EScene.CenterY += m.Center[1] - cY;
                this.engine3D.EScene.CenterZ += m.Center[2] - cZ;

                // Subtracting each captured origin component from itself sets the origin to zero,
                // the same end point the animated run reaches.
                this.engine3D.EScene.Origin[0] -= oX;
                this.engine3D.EScene.Origin[1] -= oY;
                this.engine3D.EScene.Origin[2] -= oZ;
                this.engine3D.Invalidate();
            }
        }

        /// <summary>
        /// Same lookup as SetCenterImmediate, but the move is animated by the worker instead of
        /// applied at once.
        /// </summary>
        public void SetCenter(string ID)
        {
            Mesh m = this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); });
            if (!this.bgWorker.IsBusy)
            {
                this.engine3D.EScene.perspectiveDiff = Math.Max(Math.Max(Math.Abs(m.maxX), Math.Abs(m.maxY)), Math.Abs(m.maxZ));
                cX = this.engine3D.EScene.CenterX;
                cY = this.engine3D.EScene.CenterY;
                cZ = this.engine3D.EScene.CenterZ;
                oX = this.engine3D.EScene.Origin[0];
                oY = this.engine3D.EScene.Origin[1];
                oZ = this.engine3D.EScene.Origin[2];
                this.bgWorker.RunWorkerAsync(m);
            }
        }

        /// <summary>
        /// Copies the start values captured by the last SetCenter call, not the scene's live
        /// centre, which the worker may already have moved.
        /// </summary>
        public void SaveCenter()
        {
            scX = cX;
            scY = cY;
            scZ = cZ;
            soX = oX;
            soY = oY;
            soZ = oZ;
        }

        /// <summary>
        /// Writes back into the fields the worker reads. The next SetCenter call overwrites them
        /// before it starts, so the restored values reach only a run already in progress or a later
        /// SaveCenter.
        /// </summary>
        public void LoadCenter()
        {
            cX = scX;
            cY = scY;
            cZ = scZ;
            oX = soX;
            oY = soY;
            oZ = soZ;
        }
        #endregion ///////////CENTER OBJECT BY ITS CENTER///////////////////////////////////////////////////////////////////

        #region ///////////FLICKERING////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Each mesh's flicker flag and shown colour are reset before the list is cleared, so that
        /// no mesh keeps its flicker colour. The timer is not changed here.
        /// </summary>
        public void Flicker_ClearList()
        {
            this.engine3D.current.ForEach(delegate(Mesh C) { C.IsFlickerState = false; });
            this.engine3D.current.ForEach(delegate(Mesh C) { C.ShowAmbient = C.Ambient; });
            this.engine3D.current.Clear();
        }


        /// <summary>
        /// The match ignores case, and an unknown ID does nothing. The flicker timer is turned off
        /// only when the last flickering mesh is removed.
        /// </summary>
        public void Flicker_RemoveID(string fID)
        {
            Mesh v = this.engine3D.current.Find(delegate(Mesh C) { return C.g.ToLower() == fID.ToLower(); });
            if (v != null)
            {
                this.engine3D.current.Find(delegate(Mesh C) { return C == v; }).IsFlickerState = false;
                this.engine3D.current.Find(delegate(Mesh C) { return C.g.ToLower() == fID.ToLower(); }).ShowAmbient = this.engine3D.current.Find(delegate(Mesh C) { return C.g.ToLower() == fID.ToLower(); }).Ambient;
                this.engine3D.current.Remove(v);
                if (this.engine3D.current.Count == 0)
                    this.engine3D.currentTTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Searches the full Objects list, not `current`. If the mesh is already flickering,
        /// SetFlickeringC removes it, so this call works as a toggle. Otherwise the mesh is added,
        /// and the meshes already flickering stay in the list.
        /// </summary>
        public void Flicker_AddID(string ID, float[] amb, float transparency, int rotate)
        {
            Mesh m;
            this.SceneControl.MouseStop = false;
            m = this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); });
            this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); }).IsFlickerState = true;
            this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); }).ShowAmbient = this.engine3D.Objects.Find(delegate(Mesh C) { return C.g.ToLower() == ID.ToLower(); }).Ambient;
            SetFlickeringC(m, amb, transparency, rotate);
        }


        /// <summary>
        /// The match ignores case; an empty list returns false.
        /// </summary>
        public bool Flicker_ContainsID(string ID)
        {
            if (this.engine3D.current.Count > 0)
            {
                foreach (Mesh M in this.engine3D.current)
                {
                    if (M.g.ToLower() == ID.ToLower()) return true;
                }
                return false;
            }
            else
                return false;
        }


        #region /////////SEND OBJECT (PROPERTIES CHANGE)//////////////////////////////////////////////////////////////////
        /// <summary>
        /// A value of -1 means "leave unchanged": in ambient[0], in specular[0], in transparency or
        /// in visible. The two arrays must not be null, because their first element is read. A
        /// visible value of 1 shows the mesh; any other value except -1 hides it, so 0 gives Hidden
        /// true.
        /// </summary>
        public void SendObject(string objID, IChangedParams param)
        {
            if (param.ambient[0] != -1) this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).Ambient = param.ambient;
            if (param.specular[0] != -1) this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).Specular = param.specular;
            if (param.transparency != -1) this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).Transparency = param.transparency;
            if (param.visible != -1)
                this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).Hidden = (param.visible == 1 ? false : true);
            // Runs on every call, so a mesh that was flickering goes back to showing its base
            // ambient colour.
            this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).ShowAmbient = this.engine3D.Objects.Find(delegate(Mesh O) { return O.g.ToLower() == objID.ToLower(); }).Ambient;
        }
        #endregion /////////SEND OBJECT (PROPERTIES CHANGE)//////////////////////////////////////////////////////////////////
        #region /////////FLICKER ON/OFF//////////////////////////////////////////////////////////////////

        /// <summary>
        /// Exclusive toggle. A mesh already in the list is removed, and the timer stops once the
        /// list is empty. A new mesh first clears every other flickering mesh, so at most one mesh
        /// flickers after this branch.
        /// </summary>
        public void SetFlickering(Mesh visual, float[] amb, float transp, int rotate)
        {
            if (this.engine3D.current.Contains(visual))
            {
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).IsFlickerState = false;
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).ShowAmbient = this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).Ambient;
                this.engine3D.current.Remove(visual);
                if (this.engine3D.current.Count == 0)
                    this.engine3D.currentTTimer.Enabled = false;
            }
            else
            {
                if (this.engine3D.current.Count > 0)
                {
                    this.engine3D.current.ForEach(delegate(Mesh C) { C.IsFlickerState = false; });
                    this.engine3D.current.ForEach(delegate(Mesh C) { C.ShowAmbient = C.Ambient; });
                    this.engine3D.current.Clear();
                }
                this.engine3D.current.Add(visual);
                // Each add overwrites the engine-wide rotate setting with this call's value.
                this.engine3D.changeRotate = rotate;
                // The mesh was just appended, so index Count - 1 refers to `visual`.
                this.engine3D.current[this.engine3D.current.Count - 1].IsFlickerState = true;
                this.engine3D.current[this.engine3D.current.Count - 1].SetFlickerColor(amb, transp);
                // The shown colour switches to FAmbient after SetFlickerColor has been called with
                // the given colour and transparency.
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).ShowAmbient = this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).FAmbient;
                this.engine3D.currentTTimer.Enabled = true;
            }

        }

        /// <summary>
        /// Same toggle as SetFlickering, but other flickering meshes are kept. Removing the last
        /// mesh here does not turn the timer off.
        /// </summary>
        public void SetFlickeringC(Mesh visual, float[] amb, float transp, int rotate)
        {
            if (this.engine3D.current.Contains(visual))
            {
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).IsFlickerState = false;
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).ShowAmbient = this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).Ambient;
                this.engine3D.current.Remove(visual);
            }
            else
            {
                this.engine3D.current.Add(visual);
                this.engine3D.changeRotate = rotate;
                this.engine3D.current[this.engine3D.current.Count - 1].IsFlickerState = true;
                this.engine3D.current[this.engine3D.current.Count - 1].SetFlickerColor(amb, transp);
                this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).ShowAmbient = this.engine3D.current.Find(delegate(Mesh C) { return C == visual; }).FAmbient;
                this.engine3D.currentTTimer.Enabled = true;
            }

        }

        #endregion /////////FLICKER ON/OFF//////////////////////////////////////////////////////////////////
        #endregion ///////////FLICKERING/////////////////////////////////////////////////////////////////

        #region ///////////THERAPY///////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// The view is reset and redrawn after the engine switches mode, so that the new state
        /// shows at once.
        /// </summary>
        public void StartTherapy()
        {
            this.engine3D.StartTherapy();
            this.SceneControl.ResetView();
            this.ForceInvalidate();
        }

        /// <summary>
        /// The twelve values are passed on unchanged, as four R, G, B triples.
        /// </summary>
        public void StartTherapy(float R1, float G1, float B1, float R2, float G2, float B2, float R3, float G3, float B3, float R4, float G4, float B4)
        {
            this.engine3D.StartTherapy(R1, G1, B1, R2, G2, B2, R3, G3, B3, R4, G4, B4);
            this.SceneControl.ResetView();
            this.ForceInvalidate();
        }

        public void StopTherapy()
        {
            this.engine3D.StopTherapy();
            this.SceneControl.ResetView();
            this.ForceInvalidate();
        }

        /// <summary>
        /// Unlike the start and stop methods, this neither resets the view nor invalidates; the
        /// flag is passed on to the engine.
        /// </summary>
        public void StepTherapy(bool UpdatePresentation)
        {
            this.engine3D.therapyStep(UpdatePresentation);
        }
        #endregion ///////////THERAPY///////////////////////////////////////////////////////////////////////////////////////

        #region ///////////MATERIALS/////////////////////////////////////////////////////////////////////////////////////
        public void SetDefaultProperties()
        {
            foreach (Mesh Mesh in this.engine3D.Objects)
            {
                Mesh.SetDefaultProperties();
            }
        }

        public void SetDefaultMaterials()
        {
            foreach (Mesh Mesh in this.engine3D.Objects)
            {
                Mesh.SetDefaultMaterials();
            }

        }

        /// <summary>
        /// Overwrites every mesh's transparency without asking for a redraw.
        /// </summary>
        public void SetGlobalTransparency(float f)
        {
            foreach (Mesh Mesh in this.engine3D.Objects)
                Mesh.Transparency = f;
        }

        #endregion ///////////MATERIALS/////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Always saved as JPEG, whatever extension `path` has; the bitmap is disposed after the
        /// save.
        /// </summary>
        public void SaveScreenshot(String path)
        {
            using (System.Drawing.Bitmap shot = this.engine3D.Screenshot())
                shot.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
        }

        public void SetModelLoaded(Boolean loaded)
        {
            this.engine3D.ModelLoaded = loaded;
        }

        /// <summary>
        /// Despite sharing the name, this overload sets the engine's model string, not the
        /// ModelLoaded flag.
        /// </summary>
        public void SetModelLoaded(String m_f)
        {
            this.engine3D.model = m_f;
        }


        /// <summary>
        /// The B suffix goes to the body blend factors, and the M suffix below goes to the model
        /// blend factors.
        /// </summary>
        public void SetRenderBlendValuesB(int fcta, int fctb)
        {
            this.engine3D.SetBodyBlends(fcta, fctb);
        }
        public void SetRenderBlendValuesM(int fcta, int fctb)
        {
            this.engine3D.SetModelBlends(fcta, fctb);
        }

        public void DestroyContexts()
        {
            this.engine3D.DestroyContexts();
        }
        public void LPos_change(float X, float Y, float Z)
        {
            this.engine3D.LightPos_Change(X, Y, Z);
        }

        public float[] LPos_get()
        {
            return this.engine3D.LightPos_Get();
        }

        /// <summary>
        /// Maps zoom to a 0–100 slider value. Both directions scale by MaxZoom - 1; with MaxZoom 11,
        /// setting 50 gives zoom -5 and reads back 50.
        /// </summary>
        public float SliderZoom
        {
            get { return Math.Abs(this.engine3D.EScene.Zoom / (this.engine3D.EScene.MaxZoom - 1) * 100); }
            set
            {
                this.engine3D.EScene.Zoom = -value / 100 * (this.engine3D.EScene.MaxZoom - 1);
            }
        }


        #region ///IDisposable Members///
        /// <summary>
        /// The worker is disposed first, then the two wrappers, then the engine. The wrappers'
        /// Dispose does not touch the engine, so the engine is disposed only here. LinkEngine must
        /// have run, because the wrapper fields are dereferenced.
        /// </summary>
        public void Dispose()
        {
            bgWorker.Dispose();
            _sceneControl.Dispose();
            _viewSettings.Dispose();
            engine3D.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion ///IDisposable Members///
    }
}
