/*
 * Declares the COM contract through which a client drives the 3D viewer: starting, showing and
 * closing it, loading and freeing a model, changing object colours and visibility, flickering
 * objects, therapy colour sequences, camera moves, and window, panel and menu layout. Every member
 * except GetAppVersion ends with an error argument that is passed by reference in both directions
 * and marshalled as a 32-bit unsigned integer, so the client supplies a variable and reads back
 * whatever status is written to it. Strings cross as BSTRs. The fixed Guid and the order of
 * members make up the binary contract that compiled clients bind to. Adding, removing or
 * reordering members, or changing a signature, therefore needs a new Guid and rebuilt clients.
 */
using System;
using System.Runtime.InteropServices;
using MelviDor;

namespace QuintInterfaces
{
    /// <summary>
    /// The COM interface of Quint3DComExport. The class exposes no class interface of its own, so a
    /// COM client reaches it only through this one: it declares each public method of the class that
    /// is not marked ComVisible(false), with the same signature and marshalling.
    /// </summary>
    [Guid("0C673259-5504-437E-AEF5-AC522D368C9A")]
    [ComVisible(true)]
    public interface IQuint3DComExport
    {
        /// <summary>
        /// lang and ha are In-only, so error is the only value that comes back to the caller.
        /// </summary>
        void StartApplication([In, MarshalAs(UnmanagedType.BStr)] string lang,
                              [In, MarshalAs(UnmanagedType.BStr)] string ha,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ShowForm([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void HideForm([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ForceInvalidate([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ResetPosition([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// path has no MarshalAs, but a string parameter on a COM interface defaults to BSTR, so it
        /// crosses the same way as the strings that are marked explicitly.
        /// </summary>
        void SaveScreenshot(string path, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetDefaultMaterials([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetDefaultProperties([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetGlobalTransparency(float f, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetPatientData([In, MarshalAs(UnmanagedType.BStr)] string name,
                            [In, MarshalAs(UnmanagedType.BStr)] string date,
                            [In, MarshalAs(UnmanagedType.BStr)] string sex,
                            [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void StartTherapy([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// The twelve integers are four colours, each given as an R, G, B triple in parameter
        /// order; StartTherapy above is the variant that takes none.
        /// </summary>
        void StartTherapyP(int R1, int G1, int B1,
                           int R2, int G2, int B2,
                           int R3, int G3, int B3,
                           int R4, int G4, int B4,
                           [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void StopTherapy([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// UpdatePresentation crosses as a 32-bit unsigned integer, so the client sends a number
        /// rather than a COM boolean.
        /// </summary>
        void StepTherapy([In, MarshalAs(UnmanagedType.U4)] int UpdatePresentation, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetModel([In, MarshalAs(UnmanagedType.BStr)] string model_ID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void FreeModel([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// The model string is In and Out, so the client must pass a string variable, which is
        /// replaced by the returned value.
        /// </summary>
        void GetModelID([In, Out, MarshalAs(UnmanagedType.BStr)] ref string model, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void KillApp([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// SendObjectUDT and AddFlickerObjectUDT pass an IObjectCMD or IFlickerObject by reference,
        /// marked In and Out, so the callee may hand back a changed value; SendObject and
        /// AddFlickerObject take their values as separate scalar parameters instead.
        /// </summary>
        void SendObjectUDT([In, Out] ref IObjectCMD obj, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// Colour components come as one int per channel, ambient first and then specular; Visible
        /// is a U4 flag and Transparency a float.
        /// </summary>
        void SendObject([In, MarshalAs(UnmanagedType.BStr)] string ObjID,
                        [In, MarshalAs(UnmanagedType.BStr)] string description,
                        [In] float Transparency,
                        [In, MarshalAs(UnmanagedType.U4)] int Visible,
                        [In] int Ambient_R,
                        [In] int Ambient_G,
                        [In] int Ambient_B,
                        [In] int Specular_R,
                        [In] int Specular_G,
                        [In] int Specular_B,
                        [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SuspendTimers([In,Out,MarshalAs(UnmanagedType.U4)] ref int error);
        void RestoreTimers([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void AddFlickerObject([In, MarshalAs(UnmanagedType.BStr)] string ObjID,
                              [In] int Ambient_R,
                              [In] int Ambient_G,
                              [In] int Ambient_B,
                              [In] float transparency,
                              [In] int rotate,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void AddFlickerObjectUDT([In, Out] ref IFlickerObject obj, [In] int rotate, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RemoveFlickerObject([In, MarshalAs(UnmanagedType.BStr)] string fID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ClearFlickerList([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetFlickerMode([In] int mode, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void CenterObject([In, MarshalAs(UnmanagedType.BStr)] string ID, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RightPanel_ToggleState([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// RightPanel_IsExpaned and RightPanel_IsLocked are the only members that report through
        /// both a return value and the ref error.
        /// </summary>
        Int32 RightPanel_IsExpaned([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        Int32 RightPanel_IsLocked([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RightPanel_Unlock([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RightPanel_Lock([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// The 32 bits of each value cross unchanged, so the client must read X and Y as signed
        /// integers to see a negative position.
        /// </summary>
        void Window_GetValues([In, Out, MarshalAs(UnmanagedType.U4)] ref int X,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int Y,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int width,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int height,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// Window_SetValues is the write counterpart and takes the same four values by value.
        /// </summary>
        void Window_SetValues([In, MarshalAs(UnmanagedType.U4)] Int32 X,
                              [In, MarshalAs(UnmanagedType.U4)] Int32 Y,
                              [In, MarshalAs(UnmanagedType.U4)] Int32 width,
                              [In, MarshalAs(UnmanagedType.U4)] Int32 height,
                              [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Window_DockLeft([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Window_DockRight([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Window_SetAutoDockRight([In, MarshalAs(UnmanagedType.U4)] Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Window_SetBorderStyle([In, MarshalAs(UnmanagedType.U4)] Int32 style, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// Window_IsClosed reports its state through a ref Int32 instead of a return value, unlike
        /// the RightPanel queries above.
        /// </summary>
        void Window_IsClosed([In, Out, MarshalAs(UnmanagedType.U4)] ref Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Menu_HideShowItem([In, MarshalAs(UnmanagedType.BStr)] string iname,
                               Int32 visible,
                               [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RotateLeft([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID,
                        Single degree,
                        [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RotateRight([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID,
                         Single degree,
                         [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RotateUp([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID,
                      Single degree,
                      [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void RotateDown([In, MarshalAs(UnmanagedType.BStr)] string CenterObjID,
                        Single degree,
                        [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// The Move methods take only a distance, while the Rotate methods above also take a
        /// CenterObjID string.
        /// </summary>
        void MoveLeft(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void MoveRight(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void MoveUp(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void MoveDown(float value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void Window_TopMost([In] Int32 value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ObjectList_ChangeLanguage([In, MarshalAs(UnmanagedType.BStr)] string LangName,
                                       [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SavePresentation([In, MarshalAs(UnmanagedType.BStr)] string path, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SavePresentationD([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetZoom(Single value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// GetZoom hands the zoom back in a ref float that is In and Out, while SetZoom takes it by
        /// value.
        /// </summary>
        void GetZoom([In, Out] ref Single value, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetUseDefaultTransparency([In] Int32 use, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetUseDefaultTextures([In] Int32 use, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ObjectList_Sorting_Ascending([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ObjectList_Sorting_Descending([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ObjectList_Sorting_XML([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void ObjectList_Sorting_Rebuild([In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// GetAppVersion is the only member without an error argument, so a client has no status to
        /// check; the version arrives in a ref BSTR.
        /// </summary>
        void GetAppVersion([In, Out, MarshalAs(UnmanagedType.BStr)] ref string version);
        /// <summary>
        /// SetRenderValuesBody and SetRenderValuesModel each appear twice, once with
        /// IRenderConfigAttribute arguments and once with Int32. COM has no overloading, so type
        /// library export keeps the plain name for one declaration and gives the other a decorated
        /// name, and a client must call each one by its exported name.
        /// </summary>
        void SetRenderValuesBody([In] IRenderConfigAttribute fctA,
                                 [In] IRenderConfigAttribute fctB,
                                 [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetRenderValuesModel([In] IRenderConfigAttribute fctA,
                                  [In] IRenderConfigAttribute fctB,
                                  [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        /// <summary>
        /// These Int32 forms are the second declarations of their pairs, so in an exported type
        /// library they carry the decorated names.
        /// </summary>
        void SetRenderValuesBody([In] Int32 fctA, [In] Int32 fctB, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
        void SetRenderValuesModel([In] Int32 fctA, [In] Int32 fctB, [In, Out, MarshalAs(UnmanagedType.U4)] ref int error);
    }
}
