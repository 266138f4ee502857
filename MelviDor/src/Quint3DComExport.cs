/*
 * Wraps one QuintGUI.MainWindow and its PEngine behind COM-callable methods that report their
 * status through a ref error argument instead of throwing. The private fields mw, cominit,
 * modelload, _isClosed and _lang hold the shared state. A start call creates the window and sets
 * cominit, and a model load sets modelload. Most other calls test those flags, and often
 * mw.Model_IsLoading, in a fixed order before passing the work to the window or the engine.
 * Callers therefore start the application first, then load a model, and only then use the therapy,
 * object, flicker, camera and save calls. Window geometry and panel calls made before the window
 * has loaded are queued on the window instead of run at once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.ExceptionServices;
using QuintGUI;
using QuintInterfaces;
using FileIO;

namespace MelviDor
{
    //Klasse für Schnittstellen
    [ProgId("Quint3D.ComInterafes"),
    ClassInterface(ClassInterfaceType.None),
    Guid("119AA1A9-E430-4f08-AFF4-0A24BAB71F35"),
    ComVisible(true)]
    public class Quint3DComExport : QuintInterfaces.IQuint3DComExport
    {
        /// <summary>
        /// Set to true by StartApplicationA or StartApplicationB once a window exists, and never
        /// cleared in this class. Closing the window or calling KillApp leaves it true. Every guard
        /// that returns 1 tests this flag alone.
        /// </summary>
        private bool cominit;
        /// <summary>
        /// True from a successful SetModel, or from the start of a SetModelAsync load, until
        /// FreeModel, FreeModelAsync, KillApp or a new window clears it. Calls that act on model
        /// objects return 2 while it is false.
        /// </summary>
        private bool modelload;

        /// <summary>
        /// Error codes used throughout this class: 0 is success, 1 means no window has been created
        /// yet, 2 means no model is loaded, 3 means a model is still loading, and 100 means the
        /// call threw an exception.
        /// </summary>
        [ComVisibleAttribute(false)]
        public void StartApplicationA([In][Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            // If the MainWindow constructor throws, the catch reports 100 and mw and cominit keep
            // their previous values, because neither is assigned until construction has finished.
            try
            {
                // A call creates the window when there is none or the last one has closed. Later
                // calls leave error untouched while it is open.
                if (mw == null || _isClosed)
                {
                    // The parameterless constructor is used here, so no language is passed and
                    // _lang keeps whatever value it already had.
                    mw = new QuintGUI.MainWindow();
                    // _isClosed follows the window's Closed event so that Window_IsClosed can
                    // report it without touching the window.
                    mw.Closed += mw_Closed;
                    _isClosed = false;
                    // cominit is set only after the window and its Closed handler exist, so every
                    // later guard that passes on cominit can dereference mw.
                    cominit = true;
                    // A new window starts with no model, so model calls return 2 until SetModel or
                    // SetModelAsync runs, even if an earlier window had a model loaded.
                    modelload = false;
                    error = 0;
                }
            }
            catch 
            {
                // No partial result is reported. On any failure the caller sees only 100.
                error = 100;
            }
        }

        /// <summary>
        /// This sets only the flag, so mw and cominit keep their values after the window closes;
        /// the next start creates a new window.
        /// </summary>
        void mw_Closed(object sender, EventArgs e)
        {
            // Window_IsClosed reports this flag to the host, and both start methods test it to
            // decide whether to build a replacement window.
            _isClosed = true;
        }

        /// <summary>
        /// Same as StartApplicationA, except that the language string goes to the MainWindow
        /// constructor and is also stored in _lang. It is marked not visible to COM, and
        /// StartApplication reaches it only after its own check.
        /// </summary>
        [ComVisibleAttribute(false)]
        public void StartApplicationB(
                                [In, MarshalAs(UnmanagedType.BStr)] string lang,
                                [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            try
            {
                if (mw == null || _isClosed)
                {
                    // The language is kept so that SetModel can reapply it after each model load;
                    // after SetModelAsync the window applies the same token itself.
                    _lang = lang;
                    mw = new QuintGUI.MainWindow(lang);
                    mw.Closed += mw_Closed;
                    _isClosed = false;
                    cominit = true;
                    modelload = false;

                    // As in StartApplicationA, error is written only when a window is actually
                    // created. A call while a window is open leaves error at the caller's value.
                    error = 0;
                }
            }
            catch 
            {
                error = 100;
            }
        }

        /// <summary>
        /// COM entry point for starting the window. It has no try block of its own, so an exception
        /// from AAM5_CL_RESOLVE.AACM5_VGG goes straight to the COM caller. Exceptions inside
        /// StartApplicationB are still turned into 100 there.
        /// </summary>
        [ComVisible(true)]
        public void StartApplication( [In, MarshalAs(UnmanagedType.BStr)] string lang,
                                      [In, MarshalAs(UnmanagedType.BStr)] string ha,
                                      [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            // The window is created through StartApplicationB only when AAM5_CL_RESOLVE.AACM5_VGG
            // returns false for ha. Otherwise error keeps its incoming value.
            if (!AAM5_CL_RESOLVE.AACM5_VGG(ha))
            {
                StartApplicationB(lang, ref error);
            }
        }

        /// <summary>
        /// Shows and activates the window. This call and the other window-only calls check cominit
        /// but not modelload, so they work before any model is loaded.
        /// </summary>
        [ComVisible(true)]
        public void ShowForm([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            // cominit becomes true only after a window has been created, so this guard also
            // ensures mw is not null.
            if (!cominit)
            {
                error = 1;
                return;
            }
            else
                try
                {
                    // Show makes a window that HideForm hid visible again. Activate then brings it
                    // to the foreground and gives it focus.
                    mw.Show();
                    mw.Activate();
                    error = 0;
                }
                catch 
                {
                    error = 100; 
                }
        }



        /// <summary>
        /// Hides the window without closing it. Hiding does not raise Closed, so _isClosed stays
        /// false and modelload is untouched, and ShowForm can bring back the same window with its
        /// model.
        /// </summary>
        [ComVisible(true)]
        public void HideForm([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            else
                try
                {
                    mw.Hide();
                    // GC.Collect forces a blocking collection of all generations on the calling
                    // thread before success is reported.
                    GC.Collect();
                    error = 0;
                }
                catch 
                {
                    error = 100;   
                }
        }

        /// <summary>
        /// Asks the engine to redraw. Only cominit is checked, so this runs with no model loaded,
        /// and any engine exception becomes 100.
        /// </summary>
        [ComVisible(true)]
        public void ForceInvalidate([In, Out, MarshalAs(UnmanagedType.U4 )] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            else
                try
                {
                    mw.PEngine.ForceInvalidate();
                    error = 0;
                }
                catch
                {
                    error = 100;
                }
        }
        /// <summary>
        /// Resets the camera view through the engine's scene control. Like ForceInvalidate, it
        /// needs only a created window.
        /// </summary>
        [ComVisible(true)]
        public void ResetPosition([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            else
                try
                {
                    mw.PEngine.SceneControl.ResetView();
                    error = 0;
                }
                catch
                {
                    error = 100;
                }
        }
        /// <summary>
        /// The path goes to the engine unchanged. A bad path or a failed write shows up only as
        /// error 100, with no detail passed back. There is no model check.
        /// </summary>
        [ComVisible(true)]
        public void SaveScreenshot(string path,[In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            else
                try
                {
                    mw.PEngine.SaveScreenshot(path);
                    error = 0;
                }
                catch
                {
                    error = 100;
                }
        }
        /// <summary>
        /// Model calls in this class test three conditions in a fixed order, and the first that
        /// fails decides the code. No window gives 1 even when no model is loaded, and no model
        /// gives 2 even while a load is running.
        /// </summary>
        [ComVisible(true)]
        public void SetDefaultMaterials([In, Out, MarshalAs(UnmanagedType.U4)]ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }

            // Model_IsLoading stays true while a SetModelAsync load is in progress. Returning 3
            // keeps the engine call from running against a model that is only partly loaded.
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

                try
                {
                    mw.PEngine.SetDefaultMaterials();
                    error = 0;
                }
                catch
                {
                    error = 100;
                }
        }

        /// <summary>
        /// Uses the same guard order as SetDefaultMaterials; only the engine call differs.
        /// </summary>
        [ComVisible(true)]
        public void SetDefaultProperties([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

                try
                {

                    mw.PEngine.SetDefaultProperties();
                    error = 0;

                }
                catch
                {
                    error = 100;  
                }
        }

        /// <summary>
        /// The float goes to the engine unchanged, with no range check or scaling, unlike the 0–255
        /// colour inputs elsewhere in this class.
        /// </summary>
        [ComVisible(true)]
        public void SetGlobalTransparency( float f, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

                try
                {
                    mw.PEngine.SetGlobalTransparency(f);
                    error = 0;
                }
                catch 
                {
                    error = 100;
                }
        }

        /// <summary>
        /// Only a created window is needed, so patient data can be set before any model is loaded
        /// or without one.
        /// </summary>
        [ComVisible(true)]
        public void SetPatientData([In, MarshalAs(UnmanagedType.BStr)]string name,
                                   [In, MarshalAs(UnmanagedType.BStr)]string date,
                                   [In, MarshalAs(UnmanagedType.BStr)]string sex,
                                   [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
                try
                {
                    // The patient info is passed in the order name, date, sex.
                    List<string> l = new List<string>();
                    l.Add(name);
                    l.Add(date);
                    l.Add(sex);
                    // A new list is built on every call and handed to the engine. This class keeps
                    // no copy of it.
                    mw.PEngine.SetPatientInfo(l);
                    error = 0;

                }
                catch 
                {
                    error = 100;
                }
        }
        /// <summary>
        /// Starts therapy with the engine's own colours. StartTherapyP is the variant that supplies
        /// four colours.
        /// </summary>
        [ComVisible(true)]
        public void StartTherapy([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

                try
                {
                    mw.PEngine.StartTherapy();
                    error = 0;
                }
                catch 
                {
                    error = 100;
                }
       }

        /// <summary>
        /// Takes four RGB colours as twelve ints, ordered R, G, B for colour 1, then for colours 2,
        /// 3 and 4.
        /// </summary>
        [ComVisible(true)]
        public void StartTherapyP(int R1, int G1, int B1,
                                  int R2, int G2, int B2,
                                  int R3, int G3, int B3,
                                  int R4, int G4, int B4,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
                // No clamping is applied, so out-of-range inputs pass through after scaling. For
                // example, 510 becomes 2.0f and -51 becomes -0.2f.
                try
                {
                    // Each 0–255 channel is scaled to 0–1 for the engine. For example, R1 = 51
                    // becomes 0.2f.
                    mw.PEngine.StartTherapy((R1/255.0f), (G1/255.0f), (B1/255.0f),
                                            (R2/255.0f), (G2/255.0f), (B2/255.0f), 
                                            (R3/255.0f), (G3/255.0f), (B3/255.0f), 
                                            (R4/255.0f), (G4/255.0f), (B4/255.0f));
                    error = 0;
                }
                catch 
                {
                    error = 100;
                }
      }

        /// <summary>
        /// Stops therapy behind the same three guards as StartTherapy.
        /// </summary>
        [ComVisible(true)]
        public void StopTherapy([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                mw.PEngine.StopTherapy();
                error = 0;
            }
            catch 
            {
                error = 100;
            }
        }

        /// <summary>
        /// UpdatePresentation is an int for COM. Convert.ToBoolean turns 0 into false and any other
        /// value, negative ones included, into true.
        /// </summary>
        [ComVisible(true)]
        public void StepTherapy([In, MarshalAs(UnmanagedType.U4 )]int UpdatePresentation, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                mw.PEngine.StepTherapy(Convert.ToBoolean(UpdatePresentation));
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Loads a model synchronously. On success error ends as the result of
        /// ObjectList_ChangeLanguage, not the 0 set just before it, so the host sees 0 only when
        /// the language step also succeeds.
        /// </summary>
        [ComVisible(true)]
        public void SetModel([In, MarshalAs(UnmanagedType.BStr)] string model_ID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
            // Any loaded model is freed before loading the new one. The loading check comes before
            // the free, so a model still loading makes the call return 3 and keeps it.
            if (mw.Model_IsLoading) {error = 3; return;}
            if (modelload) mw.FreeMM();
            // If FreeMM or LoadModelBin throws, the catch reports 100 and the language step does
            // not run.
            mw.LoadModelBin(model_ID);
            // modelload becomes true only after LoadModelBin returns without throwing.
            modelload = true;
            error = 0;
            // The stored start-up language is reapplied to the object list after every load. This
            // call overwrites the error value with its own result.
            ObjectList_ChangeLanguage(_lang, ref error);
            }
            catch {error = 100;}
        }
        /// <summary>
        /// Asynchronous counterpart of SetModel, marked not visible to COM. It starts the free and
        /// the load and returns at once, without applying a language here.
        /// </summary>
        [ComVisibleAttribute(false)]
        public void SetModelAsync([In, MarshalAs(UnmanagedType.BStr)] string model_ID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
            // As in SetModel, a load that is still running returns 3 before anything is freed. A
            // second call during a load therefore does nothing but report 3.
            if (mw.Model_IsLoading) {error = 3; return;}
            if (modelload) mw.FreeMMAsync();
            mw.LoadModelAsyncBin(model_ID);
            modelload = true;
            error = 0;
            // modelload is set as soon as the asynchronous load has been started, not when it
            // finishes. Later calls rely on Model_IsLoading to return 3 until loading is done; the
            // window applies the start-up language itself once the load is done.
            }
            catch {error = 100;}
        }
        /// <summary>
        /// Frees the current model synchronously. It needs a window, and a running load returns 3,
        /// but otherwise it returns 0 whether or not a model was loaded.
        /// </summary>
        [ComVisible(true)]
        public void FreeModel([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                if (modelload) mw.FreeMM();
                // modelload is cleared even when no model was loaded, so freeing twice still
                // returns 0.
                modelload = false;
                error = 0;
            }
            catch { error = 100; }
        }

        /// <summary>
        /// Like FreeModel, but it starts an asynchronous free. modelload is cleared at once, before
        /// that free has finished, so model calls return 2 right away.
        /// </summary>
        [ComVisibleAttribute(false)]
        public void FreeModelAsync([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                if (modelload) mw.FreeMMAsync();
                modelload = false;
                error = 0;
            }
            catch { error = 100; }
        }

      
        /// <summary>
        /// No ComVisible attribute is set, so this method takes its COM visibility from the class,
        /// which is marked ComVisible(true). Only cominit is checked, and whatever Model_GetCurrent
        /// returns is passed back, whether or not a model is loaded.
        /// </summary>
        public void GetModelID([In, Out, MarshalAs(UnmanagedType.BStr)] ref string model, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // model is an in/out BSTR. On any failure it keeps the value the caller passed in.
                model = mw.Model_GetCurrent;
                error = 0;
            }
            catch { error = 100; }
       }

        /// <summary>
        /// Closes and disposes the window and then forces garbage collection. cominit stays set, so
        /// later calls get past the window guard.
        /// </summary>
        [ComVisible(true)]
        public void KillApp([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // modelload is cleared first so that model calls return 2 while the window is
                // being torn down. cominit stays true and mw keeps its reference.
                modelload = false;
                // When Close goes through, it raises the window's Closed event. That runs
                // mw_Closed and sets _isClosed, so the next start call builds a new window.
                mw.Close();
                mw.Dispose();
                // WaitForPendingFinalizers blocks until the finalizers queued so far have run.
                // Only then do the forced collections below run.
                GC.WaitForPendingFinalizers();
                // Memory pressure is raised by 50 MB around the forced collections and then
                // removed by the same amount, so the net pressure is unchanged.
                GC.AddMemoryPressure(50 * 1024 * 1024);//Client Heap Göße wird um 50 MB erhöht
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.Collect();
                GC.RemoveMemoryPressure(50 * 1024 * 1024);//Client Heap Göße wird wieder auf Standardwert gesetzt
                error = 0;
            }
            catch { error = 100; }
        }


        /// <summary>
        /// Pointer-based variant, declared unsafe and marked not visible to COM. Unlike
        /// SendObjectUDT, it does not check Model_IsLoading.
        /// </summary>
        [ComVisibleAttribute(false)]
         unsafe public void SendObjectP(
           [In, Out] void* obj,
           [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                // The raw pointer is read as a single IObjectCMD struct. The caller must pass
                // memory laid out as that struct.
                IntPtr p = new IntPtr(obj);
                // ReadBackArray fills an array, so a one-element array is allocated to receive the
                // single struct.
                IObjectCMD[] arr = new IObjectCMD[1];
                UHelper.ReadBackArray<IObjectCMD>(p, arr);
                QuintInterfaces.IChangedParams param = new IChangedParams();
                // A first channel of -1 is passed on as -1.0f instead of being scaled. Every other
                // channel is divided by 255, so 255 becomes 1.0 and 128 becomes about 0.502.
                param.ambient = new float[] { (arr[0].ambient[0] == -1 ? -1.0f : (arr[0].ambient[0] / 255.0f)), (arr[0].ambient[1] / 255.0f), (arr[0].ambient[2] / 255.0f) };
                param.specular = new float[] { (arr[0].specular[0]==-1?-1.0f:(arr[0].specular[0]/255.0f)), (arr[0].specular[1] / 255.0f), (arr[0].specular[2] / 255.0f) };
                // Description, transparency and visibility are copied unchanged. Only the colour
                // channels are rescaled.
                param.description = arr[0].description;
                param.transparency = arr[0].transparency;
                param.visible = arr[0].visible;
                // The target object is chosen by the objID read from the struct.
                mw.PEngine.SendObject(arr[0].objID, param);
                error = 0;
            }
            catch
            {
                error = 100;
            }

        }

        /// <summary>
        /// Takes the struct by reference as a COM user-defined type. It applies the same conversion
        /// as SendObjectP, but behind all three guards.
        /// </summary>
        [ComVisible(true)]
        public void SendObjectUDT([In, Out] ref IObjectCMD obj,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {

                QuintInterfaces.IChangedParams param = new IChangedParams();
                // Only index 0 of each colour array is checked for -1. For example, ambient {-1,
                // 255, 0} becomes {-1.0f, 1.0f, 0.0f}, while {255, -1, 0} becomes {1.0f, about
                // -0.0039f, 0.0f}.
                param.ambient = new float[] { (obj.ambient[0] == -1 ? -1.0f : (obj.ambient[0] / 255.0f)), (obj.ambient[1] / 255.0f), (obj.ambient[2] / 255.0f) };
                param.specular = new float[] { (obj.specular[0] == -1 ? -1.0f : (obj.specular[0] / 255.0f)), (obj.specular[1] / 255.0f), (obj.specular[2] / 255.0f) };
                param.description = obj.description;
                param.transparency = obj.transparency;
                param.visible = obj.visible;
                mw.PEngine.SendObject(obj.objID, param);
                error = 0;
            }
            catch
            {
                error = 100;
            }

        }
        /// <summary>
        /// Array variant, marked not visible to COM. The guards run once for the whole array, not
        /// once per element.
        /// </summary>
        [ComVisibleAttribute(false)]
        public void SendObjectUDTArray([In, Out] IObjectCMD[] arr,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            { 
            // Elements are sent in array order. If one throws, the ones before it have already
            // been sent and error is 100. An empty array sends nothing and returns 0, and a null
            // array throws inside the try and returns 100.
            foreach (IObjectCMD r in arr)
            {
                QuintInterfaces.IChangedParams param = new IChangedParams();
                param.ambient = new float[] { (r.ambient[0] == -1 ? -1.0f : (r.ambient[0] / 255.0f)), (r.ambient[1] / 255.0f), (r.ambient[2] / 255.0f) };
                param.specular = new float[] { (r.specular[0] == -1 ? -1.0f : (r.specular[0] / 255.0f)), (r.specular[1] / 255.0f), (r.specular[2] / 255.0f) };
                param.description = r.description;
                param.transparency = r.transparency;
                param.visible = r.visible;
                mw.PEngine.SendObject(r.objID, param);
            }
                error = 0;
            }
            catch
            {
                error = 100;
            }

        }
        /// <summary>
        /// Flat-parameter variant for callers that cannot pass a struct. The colour rules match the
        /// struct variants: a -1 in the red slot is kept, and every other value is divided by 255.
        /// </summary>
        [ComVisible(true)]
        public void SendObject([In, MarshalAs(UnmanagedType.BStr)] string ObjID,
                               [In, MarshalAs(UnmanagedType.BStr)] string description,
                               [In] float Transparency,
                               [In, MarshalAs(UnmanagedType.U4)]  int Visible,
                               [In] int Ambient_R,
                               [In] int Ambient_G,
                               [In] int Ambient_B,
                               [In] int Specular_R,
                               [In] int Specular_G,
                               [In] int Specular_B,

                               [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {

                QuintInterfaces.IChangedParams param = new IChangedParams();
                param.ambient = new float[] { (Ambient_R == -1 ? -1.0f : Ambient_R / 255.0f), Ambient_G / 255.0f, Ambient_B / 255.0f };
                param.specular = new float[] { (Specular_R == -1 ? -1.0f : Specular_R / 255.0f), Specular_G / 255.0f, Specular_B / 255.0f };
                param.description = description;
                param.transparency = Transparency;
                // Visible is passed on as an int, with no conversion to bool.
                param.visible = Visible;
                mw.PEngine.SendObject(ObjID, param);
                error = 0;
            }
            catch
            {
                error = 100;
            }

        }
        //Timer-Funktionen
        [ComVisible(true)]
        public void SuspendTimers([In,Out,MarshalAs(UnmanagedType.U4)]ref int error)
        {
            // Suspends the engine's timers. A window and a model are required, but a running load
            // does not block the call.
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.SuspendTimers();
                error = 0;
            }
            catch
            {
                error = 100;                
            }
        }

        /// <summary>
        /// Counterpart of SuspendTimers, behind the same two guards.
        /// </summary>
        [ComVisible(true)]
        public void RestoreTimers([In, Out, MarshalAs(UnmanagedType.U4)]ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.RestoreTimers();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        //Flicker-Funktionen
        [ComVisible(true)]
        public void AddFlickerObject([In, MarshalAs(UnmanagedType.BStr)] string ObjID,
                                  [In]int Ambient_R,
                                  [In]int Ambient_G,
                                  [In]int Ambient_B,
                                  [In] float transparency,
                                  [In] int rotate,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            // Adds an object to the engine's flicker list with a colour, a transparency and a
            // rotate value. rotate is passed through unchanged.
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

            try
            {
                float[] ambient = new float[4];
                // All three ambient channels keep -1 as -1.0f, and any other value is scaled from
                // 0–255 to 0–1. The fourth array slot is left at 0.
                ambient[0] = (Ambient_R == -1 ? -1.0f : Ambient_R / 255.0f);
                ambient[1] = (Ambient_G == -1 ? -1.0f : Ambient_G / 255.0f);
                ambient[2] = (Ambient_B == -1 ? -1.0f : Ambient_B / 255.0f);
                mw.PEngine.Flicker_AddID(ObjID, ambient, transparency, rotate);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Pointer variant, marked not visible to COM. rotate comes as a separate argument because
        /// it is not read from the struct.
        /// </summary>
        [ComVisibleAttribute(false)]
        unsafe public void AddFlickerObjectP(
         [In, Out] void* obj,
         [In] int rotate,
         [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                // The raw pointer is read as a single IFlickerObject struct, so the caller must
                // supply memory in that layout.
                IntPtr p = new IntPtr(obj);
                IFlickerObject[] f = new IFlickerObject[1];
                UHelper.ReadBackArray<IFlickerObject>(p, f);
                float[] ambient = new float[4];
                // Unlike the SendObject colour conversion, -1 is kept on every channel here, as in
                // AddFlickerObject. For example, Fambient {-1, 128, -1} becomes {-1.0f, about
                // 0.502f, -1.0f, 0}.
                ambient[0] = (f[0].Fambient[0] == -1? -1.0f : f[0].Fambient[0]/255.0f);
                ambient[1] = (f[0].Fambient[1] == -1 ? -1.0f : f[0].Fambient[1] / 255.0f);
                ambient[2] = (f[0].Fambient[2] == -1 ? -1.0f : f[0].Fambient[2] / 255.0f);
                mw.PEngine.Flicker_AddID(f[0].objID, ambient, f[0].Transparency, rotate);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }


        /// <summary>
        /// By-reference struct variant, with the same per-channel -1 rule and the same guards as
        /// AddFlickerObject.
        /// </summary>
        [ComVisible(true)]
        public void AddFlickerObjectUDT([In, Out] ref IFlickerObject obj,
                                  [In] int rotate,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

            try
            {
                float[] ambient = new float[4];
                ambient[0] = (obj.Fambient[0] == -1 ? -1.0f : obj.Fambient[0] / 255.0f);
                ambient[1] = (obj.Fambient[1] == -1 ? -1.0f : obj.Fambient[1] / 255.0f);
                ambient[2] = (obj.Fambient[2] == -1 ? -1.0f : obj.Fambient[2] / 255.0f);
                mw.PEngine.Flicker_AddID(obj.objID, ambient, obj.Transparency, rotate);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Removes one flicker entry by its ID string. All three guards apply.
        /// </summary>
        [ComVisible(true)]
        public void RemoveFlickerObject([In, MarshalAs(UnmanagedType.BStr)] string fID,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }

            try
            {
                mw.PEngine.Flicker_RemoveID(fID);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Empties the flicker list. Only the window and the model are checked, so this can run
        /// during an asynchronous load.
        /// </summary>
        [ComVisible(true)]
        public void ClearFlickerList([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.Flicker_ClearList();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Needs only a window. The mode int goes to the engine with no range check here.
        /// </summary>
        [ComVisible(true)]
        public void SetFlickerMode([In]int mode, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                mw.PEngine.SetFlickerMode(mode);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Calls SetCenter, whereas the rotate methods use SetCenterImmediate together with
        /// SaveCenter and LoadCenter.
        /// </summary>
        [ComVisible(true)]
        public void CenterObject([In, MarshalAs(UnmanagedType.BStr)] string ID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                mw.PEngine.SetCenter(ID);
                error = 0;
            }
            catch
            {
                error = 100;
            }

        }


        /// <summary>
        /// Toggles the right panel at once when the window has loaded, and otherwise defers the
        /// toggle until it has.
        /// </summary>
        [ComVisible(true)]
        public void RightPanel_ToggleState([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }

            try
            {
                if (mw.Window_IsLoaded)
                {
                    mw.ToggleRightPanelState();
                    error = 0;
                    return;
                }

                // Before the window has loaded, the toggle is queued instead. Each queued action
                // takes four ints from loadedActionsInts, so four zeros are pushed to keep the int
                // queue aligned with the action queue.
                Action<int, int, int, int> act = mw.ToggleRightPanelState4int;
                // Here the action is enqueued before its ints, while the window geometry methods
                // enqueue the ints first. The two queues are separate, so both orders leave each
                // action paired with its four ints.
                mw.loadedActions.Enqueue(act);
                mw.loadedActionsInts.Enqueue(0);
                mw.loadedActionsInts.Enqueue(0);
                mw.loadedActionsInts.Enqueue(0);
                mw.loadedActionsInts.Enqueue(0);
                error = 0;
                return;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Returns 1 for expanded, 0 for collapsed, and -1 when no window exists or the query
        /// throws. error tells those last two cases apart.
        /// </summary>
        [ComVisible(true)]
        public Int32 RightPanel_IsExpaned([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return -1;
            }

            try
            {
                // error is set before the query runs, and the catch overwrites it with 100 if the
                // query throws.
                error = 0;
                return (mw.RightPanel_IsExpanded() ? 1 : 0);
            }
            catch
            {
                error = 100;
                return -1;
            }
        }

        /// <summary>
        /// Uses the same return convention as RightPanel_IsExpaned: 1 for locked, 0 for unlocked,
        /// and -1 together with error 1 or 100.
        /// </summary>
        [ComVisible(true)]
        public Int32 RightPanel_IsLocked([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return -1;
            }

            try
            {
                error = 0;
                return (mw.RightPanel_IsLocked() ? 1 : 0);
            }
            catch
            {
                error = 100;
                return -1;
            }
        }
        /// <summary>
        /// Unlike the toggle, unlock and lock are applied directly, with no Window_IsLoaded check
        /// and no queueing.
        /// </summary>
        [ComVisible(true)]
        public void RightPanel_Unlock([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }

            try
            {
                mw.RightPanel_Unlock();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        [ComVisible(true)]
        public void RightPanel_Lock([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }

            try
            {
                mw.RightPanel_Lock();
                error = 0;
                return;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// On success all four outputs are replaced. On error 1 or 100 they keep the values the
        /// caller passed in.
        /// </summary>
        [ComVisible(true)]
        public void Window_GetValues([In, Out, MarshalAs(UnmanagedType.U4)] ref int X,
                                 [In, Out, MarshalAs(UnmanagedType.U4)] ref int Y,
                                    [In, Out, MarshalAs(UnmanagedType.U4)] ref int width,
                                    [In, Out, MarshalAs(UnmanagedType.U4)] ref int height,
                                    [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }

            try
            {
                int nx, ny, nw, nh;
                // Temporaries are used so that nothing is written to the ref parameters until the
                // whole query has succeeded.
                mw.Window_GetValues(out nx, out ny, out nw, out nh);
                X = nx;
                Y = ny;
                width = nw;
                height = nh;

                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Applies position and size now if the window has loaded, or queues them until it has. For
        /// example, width -1 and height -1 on a primary screen with a 1040-pixel working area
        /// become 400 and 1040.
        /// </summary>
        [ComVisible(true)]
        public void Window_SetValues([In, MarshalAs(UnmanagedType.U4)] Int32 X,
                                    [In, MarshalAs(UnmanagedType.U4)] Int32 Y,
                                    [In, MarshalAs(UnmanagedType.U4)] Int32 width,
                                    [In, MarshalAs(UnmanagedType.U4)] Int32 height,
                                    [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                if (mw.Window_IsLoaded)
                {

                    // A width of -1 means the default of 400. A height of -1 means the full
                    // working-area height of the primary screen.
                    if (width == -1) width = 400;

                    // The height is read when this call runs. A later change to the primary
                    // screen's working area does not update it.
                    if (height == -1) height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

                    // A width of -2 is passed through unchanged and is never replaced by a
                    // default.
                    mw.Window_SetValues(X, Y, width == -2 ? -2 : width, height);
                    error = 0;
                    return;
                }
                // Before the window has loaded, the same defaults are resolved here and the call
                // is queued. The four ints are pushed in parameter order (X, Y, width, height) so
                // they line up with the single Window_SetValues action queued next.
                if (width == -1) width = 400;
                if (height == -1) height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                mw.loadedActionsInts.Enqueue(X);
                mw.loadedActionsInts.Enqueue(Y);
                mw.loadedActionsInts.Enqueue(width);
                mw.loadedActionsInts.Enqueue(height);
                Action<int, int, int, int> act = mw.Window_SetValues;
                mw.loadedActions.Enqueue(act);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }


        /// <summary>
        /// Docks the window to the left of the primary screen or the second screen. For example,
        /// with a 1920-wide primary screen, X = 300 selects screen 0, while X = 2000 or X = -500
        /// selects AllScreens[1] when two screens exist.
        /// </summary>
        [ComVisible(true)]
        public void Window_DockLeft([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {


                if (mw.Window_IsLoaded)
                {
                    Double X;
                    Double Y;
                    Double Width;
                    Double Height;

                    int nx, ny, nw, nh;
                    // Of the values read here, only X affects the result, because it picks the
                    // screen.
                    mw.Window_GetValues(out nx, out ny, out nw, out nh);
                    X = nx;
                    Y = ny;
                    Width = nw;
                    Height = nh;

                    //Im Primären Monitor
                    int sel = 0;
                    // A window is treated as being on the primary monitor when its X lies between
                    // the primary screen's left edge and its width. Any other X selects
                    // AllScreens[1], or the primary screen when it is the only one.
                    if (X >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.X && X < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                        sel = 0;
                    else sel = System.Windows.Forms.Screen.AllScreens.Length > 1 ? 1 : 0;

                    // The window docks to the left and top of the chosen screen's working area and
                    // fills its full height. The width is passed as -2.
                    mw.Window_SetValues(System.Windows.Forms.Screen.AllScreens[sel].WorkingArea.Left,
                        System.Windows.Forms.Screen.AllScreens[sel].WorkingArea.Top, -2,
                        System.Windows.Forms.Screen.AllScreens[sel].WorkingArea.Height);

                    error = 0;
                    return;
                }
                Double rX;
                Double rY;
                Double rWidth;
                Double rHeight;

                // Before the window has loaded there is no live position, so the stored default
                // properties decide which monitor to use.
                mw.GetDefaultProperties(out rX, out rY, out rWidth, out rHeight);
                //Im Primären Monitor
                int rsel = 0;
                // Applies the same monitor test as the loaded path, but to the X from the default
                // properties.
                if (rX >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.X && rX < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                    rsel = 0;
                else rsel = System.Windows.Forms.Screen.AllScreens.Length > 1 ? 1 : 0;


                // The ints are queued in the order X, Y, width, height to match the
                // Window_SetValues action enqueued just after them.
                mw.loadedActionsInts.Enqueue(System.Windows.Forms.Screen.AllScreens[rsel].WorkingArea.Left);
                mw.loadedActionsInts.Enqueue(System.Windows.Forms.Screen.AllScreens[rsel].WorkingArea.Top);
                mw.loadedActionsInts.Enqueue(-2);
                mw.loadedActionsInts.Enqueue(System.Windows.Forms.Screen.AllScreens[rsel].WorkingArea.Height);
                Action<int, int, int, int> act = mw.Window_SetValues;
                mw.loadedActions.Enqueue(act);
                error = 0;
                return;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Docks the window against the right edge of the chosen screen. Unlike DockLeft, it reads
        /// the live window values before it checks Window_IsLoaded.
        /// </summary>
        [ComVisible(true)]
        public void Window_DockRight([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {

                Double X;
                Double Y;
                Double Width;
                Double Height;
                int nx, ny, nw, nh;
                
                mw.Window_GetValues(out nx, out ny, out nw, out nh);
                X = nx;
                Y = ny;
                Width = nw;
                Height = nh;

                //Im Primären Monitor
                int sel = 0;
                if (X >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.X && X < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                    sel = 0;
                else sel = System.Windows.Forms.Screen.AllScreens.Length > 1 ? 1 : 0;


                // The screen is chosen from the live X here. The unloaded path below chooses
                // again, from the default properties.
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens[sel];


                if (mw.Window_IsLoaded)
                {


                    // The right edge of the working area minus the current window width gives a
                    // left X that puts the window flush with the right edge. For example, a
                    // working area with Left 0 and Width 1920 and a window 400 wide gives X =
                    // 1520.
                    mw.Window_SetValues((int)((screen.WorkingArea.Width + screen.WorkingArea.Left) - Width),//X
                        screen.WorkingArea.Top,                                                       //Top
                        -2,//width
                        System.Windows.Forms.Screen.AllScreens[sel].WorkingArea.Height);          //Height
                    error = 0;
                    return;
                }
                Double uX;
                Double uY;
                Double uWidth;
                Double uHeight;
                mw.GetDefaultProperties(out uX, out uY, out uWidth, out uHeight);
                //Im Primären Monitor
                if (uX >= System.Windows.Forms.Screen.PrimaryScreen.Bounds.X && uX < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                    sel = 0;
                else sel = System.Windows.Forms.Screen.AllScreens.Length > 1 ? 1 : 0;
                screen = System.Windows.Forms.Screen.AllScreens[sel];


                // The first queued int, in the X slot, is the fixed value -111 rather than a
                // computed coordinate. Top, -2 and Height follow as in DockLeft.
                mw.loadedActionsInts.Enqueue(-111);
                mw.loadedActionsInts.Enqueue(screen.WorkingArea.Top);
                mw.loadedActionsInts.Enqueue(-2);
                mw.loadedActionsInts.Enqueue(screen.WorkingArea.Height);
                Action<int, int, int, int> act = mw.Window_SetValues;
                mw.loadedActions.Enqueue(act);
                error = 0;
                return;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// No ComVisible attribute is set, so this method inherits the class's COM visibility. It
        /// sets the window's autoDockRight field directly, whether or not the window has loaded.
        /// </summary>
        public void Window_SetAutoDockRight([In, MarshalAs(UnmanagedType.U4)] Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // Any nonzero value turns auto-docking on.
                mw.autoDockRight = (value == 0 ? false : true);
                error = 0;
            }
            catch (Exception)
            {
                error = 100;
            }
        }
        /// <summary>
        /// The style int is passed to the window without any check here.
        /// </summary>
        [ComVisible(true)]
        public void Window_SetBorderStyle([In, MarshalAs(UnmanagedType.U4)] Int32 style, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                mw.Window_SetBorderStyle(style);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// With no window created, value is left untouched and error becomes 1.
        /// </summary>
        [ComVisible(true)]
        public void Window_IsClosed([In, Out, MarshalAs(UnmanagedType.U4)] ref Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }

            // This returns 1 once the window has raised Closed and 0 before that. It does not
            // change error.
            value = this._isClosed ? 1 : 0;
        }
        /// <summary>
        /// Any nonzero visible shows the item. Collapsed, used for 0, also removes the item from
        /// layout, unlike Hidden.
        /// </summary>
        [ComVisible(true)]
        public void Menu_HideShowItem([In, MarshalAs(UnmanagedType.BStr)] string iname, Int32 visible, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // The item is looked up by its XAML name. An unknown name is ignored and the call
                // still returns normally.
                UIElement item = mw.FindName(iname) as UIElement;
                // The as cast gives null for a name that exists but is not a UIElement, so that
                // case is ignored as well.
                if (item != null) item.Visibility = (visible == 0 ? Visibility.Collapsed : Visibility.Visible);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Rotates the view left by degree. A window and a model are required, but a running load
        /// is not checked.
        /// </summary>
        [ComVisible(true)]
        public void RotateLeft([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID, Single degree, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                // The string "-1" means rotate about the current center. Any other ID saves the
                // current center, rotates about that object, and then restores the saved center.
                if (CenterObjID != "-1")
                {
                    this.mw.PEngine.SaveCenter();
                    this.mw.PEngine.SetCenterImmediate(CenterObjID);
                }
                // If the rotation throws, LoadCenter does not run, the center set above stays in
                // effect, and error becomes 100.
                this.mw.PEngine.SceneControl.RotateLeft(degree);
                if (CenterObjID != "-1")
                    this.mw.PEngine.LoadCenter();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Uses the same center handling as RotateLeft; only the scene-control call differs.
        /// </summary>
        [ComVisible(true)]
        public void RotateRight([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID, Single degree, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                if (CenterObjID != "-1")
                {
                    this.mw.PEngine.SaveCenter();
                    this.mw.PEngine.SetCenterImmediate(CenterObjID);
                }
                this.mw.PEngine.SceneControl.RotateRight(degree);
                if (CenterObjID != "-1")
                    this.mw.PEngine.LoadCenter();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Rotates upward with the same optional temporary center as RotateLeft.
        /// </summary>
        [ComVisible(true)]
        public void RotateUp([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID, Single degree, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                if (CenterObjID != "-1")
                {
                    this.mw.PEngine.SaveCenter();
                    this.mw.PEngine.SetCenterImmediate(CenterObjID);
                }
                this.mw.PEngine.SceneControl.RotateUp(degree);
                if (CenterObjID != "-1")
                    this.mw.PEngine.LoadCenter();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Rotates downward with the same optional temporary center as RotateLeft.
        /// </summary>
        [ComVisible(true)]
        public void RotateDown([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID, Single degree, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                if (CenterObjID != "-1")
                {
                    this.mw.PEngine.SaveCenter();
                    this.mw.PEngine.SetCenterImmediate(CenterObjID);
                }
                this.mw.PEngine.SceneControl.RotateDown(degree);
                if (CenterObjID != "-1")
                    this.mw.PEngine.LoadCenter();
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }

        /// <summary>
        /// Pans the view by value through the scene control. A window and a model are required, but
        /// not a finished load.
        /// </summary>
        [ComVisibleAttribute(true)]
        //keine Überladungen
        public void MoveLeft(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.SceneControl.PanLeft(value);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Pans right behind the same two guards as MoveLeft.
        /// </summary>
        [ComVisibleAttribute(true)]
        //keine Überladungen
        public void MoveRight(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.SceneControl.PanRight(value);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Pans up behind the same two guards as MoveLeft.
        /// </summary>
        [ComVisibleAttribute(true)]
        //keine Überladungen
        public void MoveUp(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.SceneControl.PanUp(value);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Pans down behind the same two guards as MoveLeft.
        /// </summary>
        [ComVisibleAttribute(true)]
        //keine Überladungen
        public void MoveDown(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.PEngine.SceneControl.PanDown(value);
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Sets Topmost directly, with no Window_IsLoaded check and no queueing.
        /// </summary>
        [ComVisible(true)]
        public void Window_TopMost([In] Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // Only 0 and 1 are applied. Any other value leaves Topmost unchanged and still
                // reports 0.
                if (value == 1) this.mw.Topmost = true;
                if (value == 0) this.mw.Topmost = false;
                error = 0;
            }
            catch
            {
                error = 100;
            }
        }
        /// <summary>
        /// Applies a language to the object list. SetModel calls this after every synchronous load,
        /// so these guard results also become SetModel's result.
        /// </summary>
        [ComVisibleAttribute(true)]
        public void ObjectList_ChangeLanguage([In, MarshalAs(UnmanagedType.BStr)] string LangName, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                mw.ApplyLanguage(LangName);
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }

        /// <summary>
        /// Saves to the given path through the path overload of Save_XML_Click. All three guards
        /// apply.
        /// </summary>
        [ComVisible(true)]
        public void SavePresentation([In, MarshalAs(UnmanagedType.BStr)] string path, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                mw.Save_XML_Click(path);
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Saves without a path, through the button-handler overload.
        /// </summary>
        [ComVisible(true)]
        public void SavePresentationD([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                // Passing a null sender runs the same handler as the menu save button.
                mw.Save_XML_Click(null, new RoutedEventArgs());
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }


        /// <summary>
        /// For example, SetZoom(2.5) stores -2.5 in the scene control's Zoom, and GetZoom then
        /// returns 2.5.
        /// </summary>
        [ComVisible(true)]
        public void SetZoom(Single value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                // The zoom sign is inverted here and inverted again in GetZoom, so the host always
                // sees the negated engine value.
                mw.PEngine.SceneControl.Zoom = -value;
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// value is written only on success. On 1, 2, 3 or 100 it keeps the caller's value.
        /// </summary>
        [ComVisible(true)]
        public void GetZoom([In, Out] ref Single value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            if (mw.Model_IsLoading)
            {
                error = 3;
                return;
            }
            try
            {
                // This reverses the negation done in SetZoom, so a value that is set reads back
                // the same.
                value = -this.mw.PEngine.SceneControl.Zoom;
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Only a window is required, not a model, so this override can be set before SetModel.
        /// </summary>
        [ComVisible(true)]
        public void SetUseDefaultTransparency([In]Int32 use, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // Only 0 and 1 are stored in the static reader override. Other values are ignored
                // but still report success.
                if (use == 0 || use == 1)
                    FileIO.ProjectReader.OverrideUseTransparency  = use;
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Applies the same 0-or-1 rule as SetUseDefaultTransparency, to textures.
        /// </summary>
        [ComVisible(true)]
        public void SetUseDefaultTextures([In]Int32 use, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // Only 0 and 1 are stored in the static reader override. Other values are ignored
                // but still report success.
                if (use == 0 || use == 1)
                {
                    FileIO.ProjectReader.OverrideUseTextures = use;
                }
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Requires a window and a model, but not a finished load.
        /// </summary>
        [ComVisible(true)]
        public void ObjectList_Sorting_Ascending([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                // These calls reuse the list button handler, with this object as the sender.
                mw.List_SortAscendingBtn_Click(this , new RoutedEventArgs());
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Calls the descending-sort button handler, behind the same two guards as the ascending
        /// sort.
        /// </summary>
        [ComVisible(true)]
        public void ObjectList_Sorting_Descending([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.List_SortDescendingBtn_Click(this, new RoutedEventArgs());
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Calls the XML-order sort button handler, behind the same two guards.
        /// </summary>
        [ComVisible(true)]
        public void ObjectList_Sorting_XML([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.List_SortXmlBtn_Click(this, new RoutedEventArgs());
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }

        /// <summary>
        /// Calls the list rebuild button handler, behind the same two guards.
        /// </summary>
        [ComVisible(true)]
        public void ObjectList_Sorting_Rebuild([In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            if (!modelload)
            {
                error = 2;
                return;
            }
            try
            {
                mw.List_RebuildBtn_Click(this, new RoutedEventArgs());
                error = 0;
                return;
            }
            catch
            {
                error = 100;
                return;
            }
        }
        /// <summary>
        /// Has no error argument. Without a window it returns at once and version keeps the
        /// caller's value. A failure writes the literal "error".
        /// </summary>
        [ComVisible(true)]
        public void GetAppVersion([In, Out, MarshalAs(UnmanagedType.BStr)] ref string version )
        {
            if (!cominit)
            {
                return;
            }

            try
            {
                // Reads the version of the assembly that contains this class, formatted by
                // Version.ToString as dot-separated numbers.
                version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                version = "error";
            }
        }

        /// <summary>
        /// Sets the body blend values. There are two overloads, one taking the
        /// IRenderConfigAttribute enum and one taking Int32, and both reach SetRenderBlendValuesB.
        /// </summary>
        [ComVisible(true)]
        public void SetRenderValuesBody([In]IRenderConfigAttribute fctA, [In]IRenderConfigAttribute fctB,[In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                // The enum arguments are cast to int and passed on unchanged. A failure here
                // reports 999 instead of 100.
                mw.PEngine.SetRenderBlendValuesB((int)fctA, (int)fctB);
                error = 0;
            }
            catch
            {
                error = 999;
                return;
            }
        }

        /// <summary>
        /// Model counterpart that uses SetRenderBlendValuesM. Neither this nor the body version
        /// needs a loaded model.
        /// </summary>
        [ComVisible(true)]
        public void SetRenderValuesModel([In]IRenderConfigAttribute fctA, [In]IRenderConfigAttribute fctB, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                mw.PEngine.SetRenderBlendValuesM((int)fctA, (int)fctB);
                error = 0;
            }
            catch
            {
                error = 999;
                return;
            }
        }
        
         /// <summary>
         /// Int32 overload. The values go through without any check that they match a defined enum
         /// member.
         /// </summary>
         [ComVisible(true)]
        public void SetRenderValuesBody([In]Int32 fctA, [In]Int32 fctB, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                mw.PEngine.SetRenderBlendValuesB(fctA, fctB);
                error = 0;
            }
            catch
            {
                error = 999;
                return;
            }
        }

        /// <summary>
        /// Int32 overload for the model blend values, with the same 999 failure code.
        /// </summary>
        [ComVisible(true)]
        public void SetRenderValuesModel([In]Int32 fctA, [In]Int32 fctB, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error)
        {
            if (!cominit)
            {
                error = 1;
                return;
            }
            try
            {
                mw.PEngine.SetRenderBlendValuesM(fctA, fctB);
                error = 0;
            }
            catch
            {
                error = 999;
                return;
            }
        }

        /// <summary>
        /// This is null until StartApplicationA or StartApplicationB succeeds. Every other member
        /// reaches it only after checking cominit.
        /// </summary>
        private QuintGUI.MainWindow mw = null;
        /// <summary>
        /// Starts true, matching the state of having no window. mw_Closed sets it true again after
        /// each close.
        /// </summary>
        private bool _isClosed = true;
        /// <summary>
        /// Holds the language given to StartApplicationB so that SetModel can reapply it.
        /// StartApplicationA leaves it unchanged.
        /// </summary>
        private string _lang = "";
    }
}
