// MainWindow.xaml.cs

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using QuintEngine;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Data;
using QuintInterfaces;

using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

using System.Reflection;
using System.Drawing;
using FileIO;
using QuintEngine.Objects;
using QuintGUI.Objects;

using Path = System.IO.Path;
using MenuItem = System.Windows.Controls.MenuItem;
using Button = System.Windows.Controls.Button;
using ListView = System.Windows.Controls.ListView;

namespace QuintGUI
{
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Read only by RightExpander_Collapsed. When it is true, collapsing the panel also moves
        /// the window so that its right edge meets the right edge of the chosen screen's working
        /// area.
        /// </summary>
        public bool autoDockRight = false;
        /// <summary>
        /// loadedFlag is set in OnSourceInitialized and cleared in MainWindow_Closed. While it is
        /// false, Window_GetValues and RightPanel_IsExpanded answer from the saved Settings, and
        /// Window_SetValues does nothing. loadingFlag is true while a load runs and is exposed
        /// through Model_IsLoading.
        /// </summary>
        private bool loadedFlag = false, loadingFlag = false;
        /// <summary>
        /// Holds "female" or "male" after a load picks a file. It is reset to "" for an unknown id
        /// and by FreeMM and FreeMMAsync.
        /// </summary>
        private string current_model = "";

        public string Model_GetCurrent { get { return current_model; } }

        /// <summary>
        /// Only one worker is kept at a time. Each async load disposes the previous one and builds
        /// a new one, and the DoWork handlers report progress through this field.
        /// </summary>
        private BackgroundWorker workerML;

        /// <summary>
        /// Static, so it is shared by every MainWindow. It holds only the group nodes that matched
        /// at least one loaded mesh. That subset drives the grouping of the list view and is what
        /// ApplyLanguage renames.
        /// </summary>
        public static IGroupsCollection groupsD = new IGroupsCollection();

        /// <summary>
        /// Created in InitView and linked to App.control there. PEngine returns the same instance
        /// to outside callers.
        /// </summary>
        QuintInterfaces.IQuintEngine IEngine;

        public QuintInterfaces.IQuintEngine PEngine { get { return IEngine; } }

        /// <summary>
        /// Passed to the engine constructor in InitView, so the engine can call back into
        /// QCallback_action.
        /// </summary>
        private System.Action<float, int> QCallback = null;

        private QuintEngine.Qlog qLog = null;

        /// <summary>
        /// Rebuilt by ResourceLanguageReader on every load, and searched by ApplyLanguage. It stays
        /// null until the first load has run.
        /// </summary>
        List<LangPack> packs;

        /// <summary>
        /// Per-mesh settings read from QuintSettings.xml by ReadSettings. They are matched to
        /// meshes by ID in the ApplyList methods and written back by Save_XML_Click.
        /// </summary>
        private List<IExternNode> nodelist = new List<IExternNode>();
        /// <summary>
        /// Every group definition read from settings. groupsD receives only the matched subset of
        /// these.
        /// </summary>
        private List<IGroupNode> groupNodes = new List<IGroupNode>();

       
        /// <summary>
        /// Deferred calls drained by OnSourceInitialized. Each queued action consumes exactly four
        /// ints from loadedActionsInts, so the two queues must be filled in step. Window_SetValues
        /// and ToggleRightPanelState4int have the matching signature.
        /// </summary>
        public Queue<Action<int,int,int,int>> loadedActions = new Queue<Action<int,int,int,int>>();

        /// <summary>
        /// Four entries per queued action, in argument order. For actions A then B, the queue must
        /// hold a1, a2, a3, a4, b1, b2, b3, b4.
        /// </summary>
        public Queue<int> loadedActionsInts = new Queue<int>();

        /// <summary>
        /// The match ignores case because both sides are lowercased, so a mesh group "Heart" finds
        /// a node with ID "heart". It returns the first match, or null when none matches.
        /// </summary>
        private IExternNode TryFindNode(string g,List<IExternNode> nodes)
        {

            return nodes.Find(n => n.ID.ToLower() == g.ToLower());
        }

        /// <summary>
        /// Filled by ReadSettings through ref. It is then passed to the mesh readers and back to
        /// WriteXml when saving.
        /// </summary>
        bool UseTextures;
        

        /// <summary>
        /// Wraps each engine mesh in an IObject, copies display settings from the node whose ID
        /// matches the mesh's group, prepares the mesh and its textures, then adds the wrapper to
        /// the ObjectsCollectionKey resource that the list box shows. FoundGroupNodes collects each
        /// distinct group name seen. The method returns 1 when every wrapper was added, and 0 at
        /// the first failed add.
        /// </summary>
        public int ApplyList(List<QuintEngine.Objects.Mesh> rMeshes, List<IExternNode> nodes,List<string> FoundGroupNodes)
        {
            
            List<float[]> objectiveAmbients = new List<float[]>(rMeshes.Count);
            
            IObject selectedObj;
            IExternNode selectedNodeObj;

            
            
            foreach (QuintEngine.Objects.Mesh m in rMeshes)
            {
                // Every mesh gets a wrapper, even one with no matching node. Such an object keeps
                // whatever defaults IObject gives it, and is still prepared and added below.
                selectedObj=new IObject(ref IEngine, m);
                selectedNodeObj = null;

                selectedNodeObj = TryFindNode(m.g, nodes);

                if (selectedNodeObj != null)
                {
                    // The empty catch ends the copying for this mesh only. Fields set before the
                    // failure keep their values, and the loop goes on with the same mesh's Prepare
                    // and add.
                    try
                    {
                        
                        selectedObj.Position = selectedNodeObj.position;
                        selectedObj.RLayer = selectedNodeObj.rLayer;

                         
                        selectedObj.Descriptions.AddRange(selectedNodeObj.descriptions);

                        selectedObj.Hidden = selectedNodeObj.hidden;

                        selectedObj.ShowDescriptions = selectedNodeObj.showDescription;

                        // App.UseDefaultTransparency comes from ReadSettings. When it is set, each
                        // matched object gets 60 and the node's own transparency is ignored.
                        if (App.UseDefaultTransparency)
                            selectedObj.Transparency = 60;
                        else
                            selectedObj.Transparency = selectedNodeObj.transparency;


                        selectedObj.GroupName = selectedNodeObj.GroupName;

                        selectedObj.VisibleName = selectedNodeObj.VisibleName;

                        selectedObj.ID = selectedNodeObj.ID;

                        
                        selectedObj.UseTextures = selectedNodeObj.useTextures;

                        // A missing material is created here so that the override and the group
                        // bookkeeping below have a target.
                        if (m.material == null) m.material = new  QuintEngine.Objects.Material();

                        // Only the first three components of Ambient and Specular are replaced
                        // from the node. Any further component keeps its previous value.
                        if (selectedNodeObj.overrideMaterial)
                        {
                            m.material.Ambient[0] = selectedNodeObj.ambient[0];
                            m.material.Ambient[1] = selectedNodeObj.ambient[1];
                            m.material.Ambient[2] = selectedNodeObj.ambient[2];

                            m.material.Specular[0] = selectedNodeObj.specular[0];
                            m.material.Specular[1] = selectedNodeObj.specular[1];
                            m.material.Specular[2] = selectedNodeObj.specular[2];

                        }

                        

                        objectiveAmbients.Add(new float[] { m.material.Ambient[0], m.material.Ambient[1], m.material.Ambient[2] });

                        // The Contains test keeps each group name once. Three meshes in the same
                        // group add that name a single time.
                        if (!FoundGroupNodes.Contains(selectedNodeObj.GroupName)) FoundGroupNodes.Add(selectedNodeObj.GroupName);
                        
                    }
                    catch { }
                }
                else
                {
                    //can't find node??

                }
                
                // Prepare runs before GenerateTextures, and both run before the wrapper is
                // published to the list.
                m.Prepare();
                
                m.GenerateTextures();

                // TryFindResource yields null when the key is absent. The as-cast then leaves
                // null, Add throws, and control lands in this catch. Wrappers added in earlier
                // iterations stay in the collection.
                try
                {
                    (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).Add(selectedObj);
                }
                catch
                {
                    Qlog.WriteMessage("Apply list : internal error, can't find Ojects Collection resource");
                    System.Windows.MessageBox.Show("Cant find ObjectsCollectionResource");
                    return 0;
                }

            }
            GC.Collect();

            return 1;
        }

       
        // This function applies collection of Mesh(es) to control list box collection
        public int ApplyListBin(List<QuintEngine.Objects.Mesh> rMeshes, List<IExternNode> nodes, List<string> FoundGroupNodes)
        {

            List<float[]> objectiveAmbients = new List<float[]>(rMeshes.Count);

            IObject selectedObj;
            IExternNode selectedNodeObj;

            

            foreach (QuintEngine.Objects.Mesh m in rMeshes)
            {
                selectedObj = new IObject(ref IEngine, m);
                selectedNodeObj = null;

                selectedNodeObj = TryFindNode(m.g, nodes);

                if (selectedNodeObj != null)
                {
                    try
                    {

                        selectedObj.Position = selectedNodeObj.position;
                        selectedObj.RLayer = selectedNodeObj.rLayer;

                        selectedObj.Descriptions.AddRange(selectedNodeObj.descriptions);

                        selectedObj.Hidden = selectedNodeObj.hidden;

                        selectedObj.ShowDescriptions = selectedNodeObj.showDescription;

                        if (App.UseDefaultTransparency)
                            selectedObj.Transparency = 60;
                        else
                            selectedObj.Transparency = selectedNodeObj.transparency;


                        selectedObj.GroupName = selectedNodeObj.GroupName;

                        selectedObj.VisibleName = selectedNodeObj.VisibleName;

                        selectedObj.ID = selectedNodeObj.ID;


                        selectedObj.UseTextures = selectedNodeObj.useTextures;

                        if (m.material == null) m.material = new QuintEngine.Objects.Material();

                        if (selectedNodeObj.overrideMaterial)
                        {
                            m.material.Ambient[0] = selectedNodeObj.ambient[0];
                            m.material.Ambient[1] = selectedNodeObj.ambient[1];
                            m.material.Ambient[2] = selectedNodeObj.ambient[2];

                            m.material.Specular[0] = selectedNodeObj.specular[0];
                            m.material.Specular[1] = selectedNodeObj.specular[1];
                            m.material.Specular[2] = selectedNodeObj.specular[2];

                        }



                        objectiveAmbients.Add(new float[] { m.material.Ambient[0], m.material.Ambient[1], m.material.Ambient[2] });

                        if (!FoundGroupNodes.Contains(selectedNodeObj.GroupName)) FoundGroupNodes.Add(selectedNodeObj.GroupName);

                    }
                    catch { }
                }
                else
                {
                    //can't find node??

                }
                // PrepareBin is the only step that differs from ApplyList. XMLInitBin passes
                // meshes read from a binary file by BReader to this method.
                m.PrepareBin();
                m.GenerateTextures();

                try
                {
                    (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).Add(selectedObj);
                }
                catch
                {
                    Qlog.WriteMessage("Apply list : internal error, can't find Ojects Collection resource");
                    System.Windows.MessageBox.Show("Cant find ObjectsCollectionResource");
                    return 0;
                }

            }
            GC.Collect();

            return 1;
        }

        /// <summary>
        /// Does the same mapping as ApplyList, but publishes each wrapper through
        /// Dispatcher.Invoke. The collection is therefore touched only on the window's thread, and
        /// Invoke blocks until the add has finished before the next mesh is handled.
        /// </summary>
        public int ApplyListAsync(List<QuintEngine.Objects.Mesh> rMeshes, List<IExternNode> nodes, List<string> FoundGroupNodes)
        {

            List<float[]> objectiveAmbients = new List<float[]>(rMeshes.Count);

            
            IExternNode selectedNodeObj;

            foreach (QuintEngine.Objects.Mesh m in rMeshes)
            {
                IObject obj = new IObject(ref IEngine, m);

                selectedNodeObj = null;

                selectedNodeObj = TryFindNode(m.g, nodes);

                if (selectedNodeObj != null)
                {
                    try
                    {
                        
                        obj.Position = selectedNodeObj.position;
                        obj.RLayer = selectedNodeObj.rLayer;

                        
                        obj.Descriptions.AddRange(selectedNodeObj.descriptions);

                        obj.Hidden = selectedNodeObj.hidden;

                        obj.ShowDescriptions = selectedNodeObj.showDescription;

                        if (App.UseDefaultTransparency)
                            obj.Transparency = 60;
                        else
                            obj.Transparency = selectedNodeObj.transparency;

                        
                        obj.GroupName = selectedNodeObj.GroupName;


                        
                        obj.VisibleName = selectedNodeObj.VisibleName;

                        obj.ID = selectedNodeObj.ID;

                        

                        obj.UseTextures = selectedNodeObj.useTextures;


                        if (m.material == null) m.material = new QuintEngine.Objects.Material();

                        if (selectedNodeObj.overrideMaterial)
                        {
                            m.material.Ambient[0] = selectedNodeObj.ambient[0];
                            m.material.Ambient[1] = selectedNodeObj.ambient[1];
                            m.material.Ambient[2] = selectedNodeObj.ambient[2];

                            m.material.Specular[0] = selectedNodeObj.specular[0];
                            m.material.Specular[1] = selectedNodeObj.specular[1];
                            m.material.Specular[2] = selectedNodeObj.specular[2];

                        }


                        objectiveAmbients.Add(new float[] { m.material.Ambient[0], m.material.Ambient[1], m.material.Ambient[2] });

                        if (!FoundGroupNodes.Contains(selectedNodeObj.GroupName)) FoundGroupNodes.Add(selectedNodeObj.GroupName);

                    }
                    catch { }
                }
                else
                {
                    //can't find node??

                }

                m.Prepare();

                m.GenerateTextures();

                try
                {
                    // MethodInvoker is the WinForms parameterless delegate type. It gives Invoke a
                    // concrete Delegate to run.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate()
                    {
                        this.AddObjectToResource(obj);
                    }

                    );
                }
                catch
                {
                    Qlog.WriteMessage("Apply list : internal error, can't find Ojects Collection resource");
                    System.Windows.MessageBox.Show("Cant find ObjectsCollectionResource");
                    return 0;
                }

            }
            GC.Collect();

            return 1;
        }



        /// <summary>
        /// Used by ApplyListAsync so that the Add runs inside a dispatcher call.
        /// </summary>
        private void AddObjectToResource(IObject obj)
        {
            (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).Add(obj);
        }


        /// <summary>
        /// Synchronous OBJ load. The steps run in this order: dispose the old nodes and groups,
        /// read settings, choose the file from model_id, read the meshes, replace the engine's mesh
        /// list, load language packs, wrap the meshes, keep the used groups, rebuild sorting and
        /// grouping of the view, rebuild the language menu, and mark the model loaded. Exceptions
        /// propagate to LoadModel, which shows them.
        /// </summary>
        public void XMLInit(string model_id)
        {
            
            // Old nodes are disposed and the list is emptied before ReadSettings refills this same
            // list by ref.
            if (nodelist == null) nodelist = new List<IExternNode>(); else { foreach (IExternNode n in nodelist) n.Dispose(); nodelist.Clear(); }


            if (groupNodes == null) groupNodes = new List<IGroupNode>(); else { foreach (IGroupNode g in groupNodes) g.Dispose(); groupNodes.Clear(); }

            // groupsD is static and shared, so it is emptied here before this load refills it from
            // groupNodes.
            if (groupsD.Count != 0) { foreach (IGroupNode g in groupsD) g.Dispose(); groupsD.Clear(); }

            GC.Collect();

            List<QuintEngine.Objects.Mesh> mlist = new List<QuintEngine.Objects.Mesh>();

            // QuintSettings.xml, the Geometry folder and the language pack directory are all
            // resolved relative to the folder of the running assembly.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            

            ProjectReader PR = new ProjectReader(path + "\\QuintSettings.xml");
            Qlog.WriteMessage("Project reader initted");

            // ReadSettings fills nodelist and groupNodes and sets both flags through ref. Its
            // result decides later whether meshes are mapped, or whether the load throws.
            bool ProjectReadResult = PR.ReadSettings(ref nodelist, ref groupNodes, ref App.UseDefaultTransparency,ref UseTextures);

            string LongFileName = "";
string path2 = path + "\\Geometry\\";


    // Only the exact, case-sensitive ids "female" and "male" pick a file. Any other id clears
    // current_model, shows a message and returns before anything is read, so the engine's current
    // meshes stay untouched.
    switch (model_id)
    {
        case "female":

        current_model = "female";

            LongFileName = "anatomy_human_female.obj";

            break;

        case "male":

        current_model = "male";

            LongFileName = "anatomy_human_male.obj";

            break;


        default:

        current_model = "";

        Qlog.WriteMessage("Bad model id");

            System.Windows.MessageBox.Show("Can't find a model with specified id");
            return;

    }


            OBJReader Obr = new OBJReader();

            // A failed read is logged and shown, but the method continues with whatever mlist
            // holds at that point.
            try
            {

                Qlog.WriteMessage("OBJ read started");

                Obr.Read(path2, LongFileName, ref mlist, UseTextures,true);

                Qlog.WriteMessage("OBJ read ended");
            }
            catch (Exception ex)
            {
                Qlog.WriteMessage("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
                Qlog.Close();
              System.Windows.MessageBox.Show("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
            }

            Obr.Dispose();

           


            // The engine's mesh list is replaced as a whole. ApplyList then reads its input from
            // this list, not from mlist.
            App.Control.Objects.Clear();

            App.Control.Objects.AddRange(mlist.ToArray());

             



            //language!
            packs = new List<LangPack>();
            FileIO.ResourceLanguageReader.ReadDirectory(path, ref packs);

            // When a pack named like ProjectReader.langStr exists, its names are written into the
            // nodes and groups before mapping. Each new IObject therefore receives the translated
            // VisibleName directly.
            if (packs.Exists(E => E.LanguageName == ProjectReader.langStr))
            {
                FileIO.ProjectReader.ApplyLanguage(nodelist, groupNodes, packs.Find(P => P.LanguageName == ProjectReader.langStr));
            }
            

            List<string> FoundGroupNodes = new List<string>();

            // When ReadSettings reports failure, the log is closed and NotImplementedException is
            // thrown. LoadModel catches it and shows it.
            if (ProjectReadResult)
            {
               
               ApplyList(App.Control.Objects, nodelist, FoundGroupNodes);

                // The else belongs to the outer if, because the foreach body is the braced block.
                // Only groups named by at least one mapped mesh reach groupsD. With groups A, B
                // and C and meshes in A and C, groupsD gets A and C.
                if(groupNodes!=null)
                foreach (IGroupNode g in groupNodes) { if (FoundGroupNodes.Contains(g.ID)) groupsD.Add(g); }
                else
                {
                    Qlog.WriteMessage("No grouping found");
                }
               

            }
            else
            {
                Qlog.WriteMessage("XML Reading failed");
                Qlog.Close();
                throw new NotImplementedException("XML read failed.");
                

            }

            // The default view over the objects resource is what the list box displays. Sorting by
            // Position restores the settings order, and grouping is by GroupName.
            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



            view.SortDescriptions.Clear();
            view.GroupDescriptions.Clear();

            view.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));
            


            // Pre-filling GroupNames makes the list show its groups in groupsD order.
            GroupDescription groupDescription = new PropertyGroupDescription("GroupName");
            foreach (IGroupNode g in groupsD)
            {
                groupDescription.GroupNames.Add(g.ID);
            }

            
            view.GroupDescriptions.Add(groupDescription);

            // The menu is rebuilt on every load. Each item's Header is a pack's LanguageName,
            // which menu_changelanguage_Click hands to ApplyLanguage.
            menu_language.Items.Clear();
           

            foreach (LangPack p in packs)
            {
                MenuItem mi = new MenuItem();

                mi.Click += new RoutedEventHandler(menu_changelanguage_Click);

                mi.Header = p.LanguageName;

                menu_language.Items.Add(mi);
            }



            // The engine is told that a model is present, and the control is redrawn.
            PEngine.SetModelLoaded(true);

            App.Control.Invalidate();
        }

        /// <summary>
        /// Binary variant of XMLInit. It returns false for an unknown id or a failed read, and true
        /// once the view and menu are rebuilt. A failed settings read still throws.
        /// </summary>
        public bool XMLInitBin(string model_id)
        {

            if (nodelist == null) nodelist = new List<IExternNode>(); else { foreach (IExternNode n in nodelist) n.Dispose(); nodelist.Clear(); }


            if (groupNodes == null) groupNodes = new List<IGroupNode>(); else { foreach (IGroupNode g in groupNodes) g.Dispose(); groupNodes.Clear(); }

            if (groupsD.Count != 0) { foreach (IGroupNode g in groupsD) g.Dispose(); groupsD.Clear(); }

            GC.Collect();

            List<QuintEngine.Objects.Mesh> mlist = new List<QuintEngine.Objects.Mesh>();

            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


            ProjectReader PR = new ProjectReader(path + "\\QuintSettings.xml");
            Qlog.WriteMessage("Project reader initted");

            bool ProjectReadResult = PR.ReadSettings(ref nodelist, ref groupNodes, ref App.UseDefaultTransparency, ref UseTextures);

            string LongFileName = "";
            string path2 = path + "\\Geometry\\";


            switch (model_id)
            {
                case "female":

                    // Before reading, the engine receives a tag string for the chosen model
                    // through the string overload of SetModelLoaded.
                    IEngine.SetModelLoaded("f");

                    current_model = "female";

                    LongFileName = "female.bin";

                    break;

                case "male":

                    IEngine.SetModelLoaded("m");

                    current_model = "male";

                    LongFileName = "male.bin";

                    break;


                default:

                    current_model = "";

                    Qlog.WriteMessage("Bad model id");

                    System.Windows.MessageBox.Show("Can't find a model with specified id");
                    
                    return false;

            }

            try
            {

                Qlog.WriteMessage("OBJ read started");

                // The file read is female.bin or male.bin inside the Geometry folder next to the
                // assembly.
                BReader.ReadBinary(path2+"\\"+LongFileName, mlist, UseTextures);

                Qlog.WriteMessage("OBJ read ended");
            }
            catch (Exception ex)
            {
                Qlog.WriteMessage("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
                Qlog.Close();
                System.Windows.MessageBox.Show("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
                // Unlike XMLInit, a read failure returns false here, before the engine's mesh list
                // is replaced.
                return false;
            }




            App.Control.Objects.Clear();

            App.Control.Objects.AddRange(mlist.ToArray());





            //language!
            packs = new List<LangPack>();
            FileIO.ResourceLanguageReader.ReadDirectory(path, ref packs);

            if (packs.Exists(E => E.LanguageName == ProjectReader.langStr))
            {
                FileIO.ProjectReader.ApplyLanguage(nodelist, groupNodes, packs.Find(P => P.LanguageName == ProjectReader.langStr));
            }


            List<string> FoundGroupNodes = new List<string>();

            if (ProjectReadResult)
            {

                ApplyListBin(App.Control.Objects, nodelist, FoundGroupNodes);

                if (groupNodes != null)
                    foreach (IGroupNode g in groupNodes) { if (FoundGroupNodes.Contains(g.ID)) groupsD.Add(g); }
                else
                {
                    Qlog.WriteMessage("No grouping found");
                }


            }
            else
            {
                Qlog.WriteMessage("XML Reading failed");
                Qlog.Close();
                throw new NotImplementedException("XML read failed.");


            }

            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



            view.SortDescriptions.Clear();
            view.GroupDescriptions.Clear();

            view.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));



            GroupDescription groupDescription = new PropertyGroupDescription("GroupName");
            foreach (IGroupNode g in groupsD)
            {
                groupDescription.GroupNames.Add(g.ID);
            }


            view.GroupDescriptions.Add(groupDescription);

            menu_language.Items.Clear();


            foreach (LangPack p in packs)
            {
                MenuItem mi = new MenuItem();

                mi.Click += new RoutedEventHandler(menu_changelanguage_Click);

                mi.Header = p.LanguageName;

                menu_language.Items.Add(mi);
            }



            PEngine.SetModelLoaded(true);

            App.Control.Invalidate();

            return true;
        }

        /// <summary>
        /// The Header holds the LanguageName set when the menu was built. ApplyLanguage accepts
        /// either a token or a name, without regard to case.
        /// </summary>
        void menu_changelanguage_Click(object sender, RoutedEventArgs e)
        {
            string lang = (sender as MenuItem).Header.ToString();

            ApplyLanguage(lang);
        }

        /// <summary>
        /// Unloads the current model on the calling thread. It marks the engine unloaded first,
        /// then disposes and clears nodes, groups, engine meshes, list items and resource objects.
        /// It then drops sorting and grouping from the view, refreshes the view and forces
        /// collections. groupsD is left as it is; the next load empties it.
        /// </summary>
        public void FreeMM()
        {
            

            // The engine is marked unloaded before the meshes it draws from are disposed.
            PEngine.SetModelLoaded(false);

            foreach (IExternNode n in nodelist) n.Dispose();
            nodelist.Clear();

            foreach (IGroupNode g in groupNodes) g.Dispose();
            groupNodes.Clear();


            foreach (Mesh m in App.control.Objects) m.Dispose();
            App.control.Objects.Clear();

     
            // Each list box item is cast to IDisposable and disposed.
            foreach (object o in ObjectsListbox.Items) (o as IDisposable).Dispose();


            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));

            view.SortDescriptions.Clear();
            view.GroupDescriptions.Clear();

             

            foreach (IObject o in this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection) o.Dispose();
            (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).Clear();

            // The list and the view are refreshed so the cleared collection is what the user sees.
            ObjectsListbox.Items.Refresh();
            view.Refresh();

            PEngine.ForceInvalidate();


            current_model = "";



            // A forced full collection of all generations is followed by a default collection.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.Collect();
            
            // App.Control.resort is set here as well as at the start of each load method.
            App.Control.resort = true;
        }

        /// <summary>
        /// Runs the same teardown as FreeMM inside Dispatcher.Invoke, so it can be called from any
        /// thread. It blocks until the teardown is done.
        /// </summary>
        public void FreeMMAsync()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {

                PEngine.SetModelLoaded(false);





                foreach (IExternNode n in nodelist)
                {
                    n.Dispose();
                }


               



                nodelist.Clear();




                foreach (IGroupNode g in groupNodes)
                {
                    g.Dispose();
                }
                groupNodes.Clear();

                foreach (Mesh m in App.control.Objects)
                {

                    m.Dispose();
                }
                App.control.Objects.Clear();

                foreach (object o in ObjectsListbox.Items)
                {

                    (o as System.IDisposable).Dispose();
                }

                ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



                view.SortDescriptions.Clear();
                view.GroupDescriptions.Clear();





                foreach (IObject o in this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection)
                {

                    o.Dispose();
                }

                (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).Clear();

                ObjectsListbox.Items.Refresh();
                view.Refresh();

                PEngine.ForceInvalidate();


                current_model = "";



                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                GC.Collect();

                App.Control.resort = true;
                

            }

            );

            
        }

        /// <summary>
        /// Synchronous binary load. Errors are shown rather than thrown, and only a model that
        /// loaded is marked loaded and gets the view reset.
        /// </summary>
        public void LoadModelBin(string model_id)
        {
            // loadingFlag stays true only for the duration of XMLInitBin, and is cleared whether
            // it succeeds, fails or throws.
            loadingFlag = true;
            bool loaded = false;
            try
            {
                App.control.resort = true;

                Qlog.WriteMessage("XML init started");

                loaded = XMLInitBin(model_id);
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show("Error in xml init found\n" + ex.InnerException + "\n" + ex.ToString() + "\n\n");

            }
            loadingFlag = false;
            if (!loaded) return;
            PEngine.SetModelLoaded(true);

            // Resets the camera, default properties and materials, and redraws once the new model
            // is in place.
            Button_Reset_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Starts a binary load on a fresh BackgroundWorker and returns at once. model_id travels
        /// as e.Argument to worker_DoWork_Bin. worker_RunWorkerCompleted then finishes the work on
        /// the UI thread.
        /// </summary>
        public void LoadModelAsyncBin(string model_id)
        {
            
            try
            {

                App.control.resort = true;
               
                Qlog.WriteMessage("XML init started");


                // The previous worker is disposed and a new one is created for every load, so the
                // handlers are attached once per worker.
                if (workerML != null)
                {
                    workerML.Dispose();
                }

                workerML = new BackgroundWorker();

                workerML.DoWork += new DoWorkEventHandler(worker_DoWork_Bin);

                workerML.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                workerML.WorkerReportsProgress = true;

                workerML.ProgressChanged += new ProgressChangedEventHandler(workerML_ProgressChanged);

                workerML.WorkerSupportsCancellation = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in async xml init found\n" + ex.InnerException + "\n" + ex.ToString() + "\n\n");



            }

            // RunWorkerAsync sits outside the try, so it runs even when the setup above reported
            // an error.
            workerML.RunWorkerAsync(model_id);
        }


        /// <summary>
        /// OBJ counterpart of LoadModelAsyncBin. It starts worker_DoWork with the same completion
        /// and progress handlers.
        /// </summary>
        public void LoadModelAsync(string model_id)
        {
            try
            {

                App.control.resort = true;

                Qlog.WriteMessage("XML init started");


                if (workerML != null)
                {
                    workerML.Dispose();
                }

                workerML = new BackgroundWorker();

                workerML.DoWork += new DoWorkEventHandler(worker_DoWork);

                workerML.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                workerML.WorkerReportsProgress = true;

                workerML.ProgressChanged += new ProgressChangedEventHandler(workerML_ProgressChanged);

                workerML.WorkerSupportsCancellation = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error in async xml init found\n" + ex.InnerException + "\n" + ex.ToString() + "\n\n");



            }

            workerML.RunWorkerAsync(model_id);
        }



        /// <summary>
        /// Progress is raised on the thread that started the worker. The value 0 (before reading)
        /// shows "Loading model", 10 (after reading) shows "Applying model", and 20 (at the end)
        /// sets an empty list, which clears the text. Any other value is ignored.
        /// </summary>
        private void workerML_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            

            switch (e.ProgressPercentage)
            {
                case 0:

                    List<string> texts = new List<string>(1);

                    texts.Add("Loading model");

                    PEngine.SetPatientInfo(texts);
                    PEngine.ForceInvalidate();
                    
                    break;

                case 10:

                    List<string> texts2 = new List<string>(1);

                    texts2.Add("Applying model");

                    PEngine.SetPatientInfo(texts2);
                    PEngine.ForceInvalidate();
                    break;
                    

                case 20:
                    List<string> texts3 = new List<string>(0);

                    

                    PEngine.SetPatientInfo(texts3);
                    PEngine.ForceInvalidate();



                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread once DoWork ends, including after DoWork throws; then the error
        /// is shown and the model is not marked loaded.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The flag is cleared first, so Model_IsLoading turns false even when the load failed.
            loadingFlag = false;
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show("Error in async xml init found\n" + e.Error.InnerException + "\n" + e.Error.ToString() + "\n\n");
                return;
            }
            PEngine.SetModelLoaded(true);

            Button_Reset_Click(this, new RoutedEventArgs());

        }

        /// <summary>
        /// Runs on the worker thread. The file read and the language pack loading happen here.
        /// Settings, the engine list swap, the mapping, the view and the menu are all handed to the
        /// window's thread through Dispatcher.Invoke, each call blocking until done.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            
            loadingFlag = true;

            string model_id = (string)e.Argument;



            // Old nodes, groups and the shared groupsD are disposed and emptied before the
            // settings are read again.
            if (nodelist == null) nodelist = new List<IExternNode>(); else { foreach (IExternNode n in nodelist) n.Dispose(); nodelist.Clear(); }


            if (groupNodes == null) groupNodes = new List<IGroupNode>(); else { foreach (IGroupNode g in groupNodes) g.Dispose(); groupNodes.Clear(); }

            if (groupsD.Count != 0) { foreach (IGroupNode g in groupsD) g.Dispose(); groupsD.Clear(); }

            GC.Collect();

            List<QuintEngine.Objects.Mesh> mlist = new List<QuintEngine.Objects.Mesh>();

            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            ProjectReader PR = new ProjectReader(path + "\\QuintSettings.xml");
            Qlog.WriteMessage("Project reader initted");

            bool ProjectReadResult = false;



            // Invoke blocks, so ProjectReadResult, captured by the delegate, is assigned before
            // the file choice below reads it.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {


               ProjectReadResult = PR.ReadSettings(ref nodelist, ref groupNodes, ref App.UseDefaultTransparency, ref UseTextures);

            }

            );
            string LongFileName = "";
string path2 = path + "\\Geometry\\";


    switch (model_id)
    {
        case "female":

        current_model = "female";

            LongFileName = "anatomy_human_female.obj";

            break;

        case "male":

        current_model = "male";

            LongFileName = "anatomy_human_male.obj";

            break;


        default:

        current_model = "";

        Qlog.WriteMessage("Bad model id");

            System.Windows.MessageBox.Show("Can't find a model with specified id");
            return;

    }


            OBJReader Obr = new OBJReader();

            try
            {

                Qlog.WriteMessage("OBJ read started");

                // Progress 0 makes workerML_ProgressChanged show the loading text before the long
                // read starts.
                workerML.ReportProgress(0);

                Obr.Read(path2, LongFileName, ref mlist, UseTextures, true);

                Qlog.WriteMessage("OBJ read ended");
            }

            catch (Exception ex)
            {
                Qlog.WriteMessage("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
                Qlog.Close();
                System.Windows.MessageBox.Show("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
            }

            // The reader is disposed whether or not the read succeeded.
            Obr.Dispose();

           

            // Progress 10 switches the status text to the applying stage.
            workerML.ReportProgress(10);

            // The engine draws from this list on the UI thread, so it is swapped there.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                App.Control.Objects.Clear();

                App.Control.Objects.AddRange(mlist.ToArray());
            });



            

            

            //language!
            packs = new List<LangPack>();
            FileIO.ResourceLanguageReader.ReadDirectory(path, ref packs);

            if (packs.Exists(E => E.LanguageName == ProjectReader.langStr))
            {
                FileIO.ProjectReader.ApplyLanguage(nodelist, groupNodes, packs.Find(P => P.LanguageName == ProjectReader.langStr));
            }

            List<string> FoundGroupNodes = new List<string>();

            // A throw in this branch ends DoWork. BackgroundWorker then passes the exception as
            // e.Error to worker_RunWorkerCompleted, which shows it and leaves the model unmarked.
            if (ProjectReadResult)
            {

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                {

                    // ApplyListAsync runs on the window's thread here, so its own inner Invoke
                    // calls are made from that same thread.
                    ApplyListAsync(App.Control.Objects, nodelist, FoundGroupNodes);

                }
                
                
                );
                
                // groupsD is filled here after the mapping call has returned. The view code below
                // reads it in a later Invoke.
                if (groupNodes != null)
                    foreach (IGroupNode g in groupNodes) { if (FoundGroupNodes.Contains(g.ID)) groupsD.Add(g); }
                else
                {
                    Qlog.WriteMessage("No grouping found");
                }

            }
            else
            {
                Qlog.WriteMessage("XML Reading failed");
                Qlog.Close();
                throw new NotImplementedException("XML read failed.");


            }

            //cant be async

            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {

                // FindResource and the collection view belong to the window, so this block runs
                // through the dispatcher.
                ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));




                view.SortDescriptions.Clear();
                view.GroupDescriptions.Clear();

                view.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));


                GroupDescription groupDescription = new PropertyGroupDescription("GroupName");
                foreach (IGroupNode g in groupsD)
                {
                    groupDescription.GroupNames.Add(g.ID);
                }


                view.GroupDescriptions.Add(groupDescription);

            }
            
            
            );





            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                menu_language.Items.Clear();

            });




            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                foreach (LangPack p in packs)
                {
                    MenuItem mi = new MenuItem();

                    mi.Click += new RoutedEventHandler(menu_changelanguage_Click);

                    mi.Header = p.LanguageName;

                    menu_language.Items.Add(mi);
                }

            });




            // Progress 20 clears the status text once the list and the menu are rebuilt.
            workerML.ReportProgress(20);


            App.Control.Invalidate();

        }

        /// <summary>
        /// Binary counterpart of worker_DoWork. It reads with BReader, and after rebuilding the
        /// language menu it applies the language chosen at start-up.
        /// </summary>
        private void worker_DoWork_Bin(object sender, DoWorkEventArgs e)
        {

            loadingFlag = true;

            string model_id = (string)e.Argument;



            if (nodelist == null) nodelist = new List<IExternNode>(); else { foreach (IExternNode n in nodelist) n.Dispose(); nodelist.Clear(); }


            if (groupNodes == null) groupNodes = new List<IGroupNode>(); else { foreach (IGroupNode g in groupNodes) g.Dispose(); groupNodes.Clear(); }

            if (groupsD.Count != 0) { foreach (IGroupNode g in groupsD) g.Dispose(); groupsD.Clear(); }

            GC.Collect();

            List<QuintEngine.Objects.Mesh> mlist = new List<QuintEngine.Objects.Mesh>();

            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            ProjectReader PR = new ProjectReader(path + "\\QuintSettings.xml");
            Qlog.WriteMessage("Project reader initted");

            bool ProjectReadResult = false;



            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {


                ProjectReadResult = PR.ReadSettings(ref nodelist, ref groupNodes, ref App.UseDefaultTransparency, ref UseTextures);

            }

            );
            string LongFileName = "";
            string path2 = path + "\\Geometry\\";


            switch (model_id)
            {
                case "female":

                    current_model = "female";

                    LongFileName = "female.bin";

                    break;

                case "male":

                    current_model = "male";

                    LongFileName = "male.bin";

                    break;


                default:

                    current_model = "";

                    Qlog.WriteMessage("Bad model id");

                    System.Windows.MessageBox.Show("Can't find a model with specified id");
                    return;

            }

            try
            {

                Qlog.WriteMessage("OBJ read started");

                workerML.ReportProgress(0);

                // As in XMLInitBin, the file is female.bin or male.bin inside the Geometry folder.
                BReader.ReadBinary(path2+"\\"+LongFileName, mlist, UseTextures);

                Qlog.WriteMessage("OBJ read ended");
            }

            catch (Exception ex)
            {
                Qlog.WriteMessage("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
                Qlog.Close();
                System.Windows.MessageBox.Show("Obj read failed. Possible culture info issue.\n" + ex.InnerException + ex.ToString());
            }



            // Reported even when the read failed, since the catch above does not return.
            workerML.ReportProgress(10);

            // The engine draws from this list on the UI thread, so it is swapped there.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                App.Control.Objects.Clear();

                App.Control.Objects.AddRange(mlist.ToArray());
            });






            //language!
            packs = new List<LangPack>();
            FileIO.ResourceLanguageReader.ReadDirectory(path, ref packs);

            if (packs.Exists(E => E.LanguageName == ProjectReader.langStr))
            {
                FileIO.ProjectReader.ApplyLanguage(nodelist, groupNodes, packs.Find(P => P.LanguageName == ProjectReader.langStr));
            }

            List<string> FoundGroupNodes = new List<string>();

            if (ProjectReadResult)
            {

                this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
                {

                    ApplyListAsync(App.Control.Objects, nodelist, FoundGroupNodes);

                }


                );

                if (groupNodes != null)
                    foreach (IGroupNode g in groupNodes) { if (FoundGroupNodes.Contains(g.ID)) groupsD.Add(g); }
                else
                {
                    Qlog.WriteMessage("No grouping found");
                }

            }
            else
            {
                Qlog.WriteMessage("XML Reading failed");
                Qlog.Close();
                throw new NotImplementedException("XML read failed.");


            }

            //cant be async

            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {

                ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));




                view.SortDescriptions.Clear();
                view.GroupDescriptions.Clear();

                view.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));


                GroupDescription groupDescription = new PropertyGroupDescription("GroupName");
                foreach (IGroupNode g in groupsD)
                {
                    groupDescription.GroupNames.Add(g.ID);
                }


                view.GroupDescriptions.Add(groupDescription);

            }


            );





            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                menu_language.Items.Clear();

            });




            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                foreach (LangPack p in packs)
                {
                    MenuItem mi = new MenuItem();

                    mi.Click += new RoutedEventHandler(menu_changelanguage_Click);

                    mi.Header = p.LanguageName;

                    menu_language.Items.Add(mi);
                }

                // The start-up language is applied to the new list, as SetModel does after a
                // synchronous load.
                ApplyLanguage(QuintGUI.Language.Translate.CurrentLanguage);
            });




            workerML.ReportProgress(20);


            App.Control.Invalidate();

        }

        /// <summary>
        /// Synchronous OBJ load through XMLInit, with errors shown rather than thrown. After it,
        /// three fixed lines of patient text are set on the engine and the view is reset, whether
        /// or not the load succeeded.
        /// </summary>
        public void LoadModel(string model_id)
        {

            try
            {

                App.control.resort = true;

                Qlog.WriteMessage("XML init started");

                XMLInit(model_id);
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show("Error in xml init found\n" + ex.InnerException + "\n" + ex.ToString() + "\n\n");

            }



            List<string> texts = new List<string>();

            texts.Add("Patient: Erika Beispiel");
            texts.Add("Geburtsdatum: 01.01.1960");
            texts.Add("Geschlecht: weiblich");

            IEngine.SetPatientInfo(texts);

            Button_Reset_Click(this, new RoutedEventArgs());
        
        }




        /// <summary>
        /// The window can only be built through MainWindow(string language). This constructor
        /// always throws.
        /// </summary>
        public MainWindow()
        {
            throw new NotSupportedException("Application cannot be started that way");
        }

        /// <summary>
        /// Sets up the window in this order: hook window events, open the log, store the language,
        /// build the XAML tree, size and place the window, create the engine in InitView, host the
        /// engine control, and link the joystick. If InitializeComponent fails, the constructor
        /// returns early and none of the engine steps run.
        /// </summary>
        public MainWindow(string language)
        {
            
            Loaded += new RoutedEventHandler(MainWindow_Loaded);

            Closed += new EventHandler(MainWindow_Closed);

            Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);


            qLog = new Qlog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\QuintLog.txt");

            // The token is stored lowercased. ApplyLanguage lowercases both sides of its
            // comparison anyway.
            QuintGUI.Language.Translate.CurrentLanguage = language.ToLower();

            Qlog.WriteMessage("Starting application with " + QuintGUI.Language.Translate.CurrentLanguage + " language token");

            try
            {
                InitializeComponent();

                RightExpander.Expanded += new RoutedEventHandler(RightExpander_Expanded);
                RightExpander.Collapsed += new RoutedEventHandler(RightExpander_Collapsed);
            }
            catch (Exception ex)
            {
                Qlog.WriteMessage("WPF : Init failed");
                System.Windows.MessageBox.Show("WPF INIT FAILED");
                Qlog.Close();
                return;

            }

            // This height and position apply until OnSourceInitialized, which overwrites them from
            // the saved Settings.
            this.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            this.Left = 0;

            this.Top = 0;

            QuintEngine.Qlog.WriteMessage("WPF : Init succesful");

            // InitView must finish before the next lines, because they read App.Control and
            // IEngine.SceneControl, which it creates.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (MethodInvoker)delegate
            {
                InitView();

            }
            );

            Qlog.WriteMessage("Engine : Init succesful");

            // App.Control, created in InitView, is placed in the WindowsFormsHost from the XAML.
            windowsFormsHost.Child = App.Control;

            JoystickCtrl.LinkSceneCtrl(IEngine.SceneControl);

            Qlog.WriteMessage("Engine : Link succesful");

            

        }

        /// <summary>
        /// Always returns the saved Settings values, whatever the current window state.
        /// </summary>
        public void GetDefaultProperties(out double Left,out double Top,out double Width, out double Height)
        {
            Left = QuintGUI.Properties.Settings.Default.Left;

            Top = QuintGUI.Properties.Settings.Default.Top;

            Width = QuintGUI.Properties.Settings.Default.Width;

            Height = QuintGUI.Properties.Settings.Default.Height;

        }


        /// <summary>
        /// Restores the panel state and the window bounds from Settings, marks the window loaded,
        /// then runs each deferred action. For example, a queued Window_SetValues with ints 100,
        /// 50, -2, -2 sets Left 100 and Top 50, and keeps width and height.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Setting IsExpanded can raise the expander handlers that change Width. Width is
            // assigned after it, so the saved width is the one that stays.
            RightExpander.IsExpanded = QuintGUI.Properties.Settings.Default.RightPanelExpanded;

            this.Left = QuintGUI.Properties.Settings.Default.Left;

            this.Top = QuintGUI.Properties.Settings.Default.Top;
            
            this.Width = QuintGUI.Properties.Settings.Default.Width;
            
            this.Height=QuintGUI.Properties.Settings.Default.Height;



            loadedFlag = true;

            // Each action dequeues four ints in order. An action queued without its four ints
            // would take values meant for the next one.
            while (loadedActions.Count != 0)
            {
                loadedActions.Dequeue().Invoke(loadedActionsInts.Dequeue(), loadedActionsInts.Dequeue(), loadedActionsInts.Dequeue(),loadedActionsInts.Dequeue());
            }
        }

        /// <summary>
        /// Saves the panel state and the bounds on closing. Size comes from ActualWidth and
        /// ActualHeight, and position from Left and Top.
        /// </summary>
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            QuintGUI.Properties.Settings.Default.RightPanelExpanded=RightExpander.IsExpanded;
            QuintGUI.Properties.Settings.Default.Left=Left;
            QuintGUI.Properties.Settings.Default.Top=Top;
            QuintGUI.Properties.Settings.Default.Width=this.ActualWidth;
            QuintGUI.Properties.Settings.Default.Height=this.ActualHeight;

            QuintGUI.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shrinks the window by the expander width minus 24; a 300-wide expander takes off 276.
        /// With autoDockRight set, the window is then moved to the right edge of the chosen screen.
        /// </summary>
        void RightExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            
            this.Width -= RightExpander.ActualWidth - 24;

            if (autoDockRight) 
            {
                int X, Y, width, height;

                Window_GetValues(out X, out Y, out width, out height);

                int id = 0;

                // A window whose X lies inside the primary bounds uses screen 0; any other X uses
                // AllScreens[1], or screen 0 when it is the only one.
                if (X >= Screen.PrimaryScreen.Bounds.X && X < Screen.PrimaryScreen.Bounds.Width) id = 0; else id = Screen.AllScreens.Length > 1 ? 1 : 0;

                Screen ChoosenScreen = Screen.AllScreens[id];

                if (this.Window_IsLoaded)
                 {
                     // The new X is the working area's right edge minus the window width. With a
                     // working area starting at 1920 and 1920 wide, and a window 800 wide, X is
                     // 3040. The -2 keeps the current width.
                     Window_SetValues(ChoosenScreen.WorkingArea.Width + ChoosenScreen.WorkingArea.Left - width, ChoosenScreen.WorkingArea.Top, -2, ChoosenScreen.WorkingArea.Height);

                 }    
                
            }
            
        }


        /// <summary>
        /// Grows the window by the joystick width, the expander width and 6 more.
        /// </summary>
        void RightExpander_Expanded(object sender, RoutedEventArgs e)
        {
            this.Width += JoystickCtrl.ActualWidth + RightExpander.ActualWidth + 6;
        }

        /// <summary>
        /// Closes the log and clears loadedFlag, so later Window_SetValues calls do nothing and the
        /// getters fall back to Settings.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Qlog.Close();
            loadedFlag = false;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once the window is shown, resets the camera, refreshes the list and redraws the engine
        /// control.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IEngine.SceneControl.ResetView();


            ObjectsListbox.Items.Refresh();
            GC.Collect();
            App.Control.Invalidate();

            

        }

        /// <summary>
        /// Any exception from base mouse handling is shown in a message box instead of leaving the
        /// handler.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Creates the engine control with the callback and wraps it in IQuintEngine. It then
        /// publishes the scene control as the ISceneControlKey resource, so it can be looked up by
        /// key. A constructor failure is shown, and the wrapping still runs.
        /// </summary>
        private void InitView()
        {
            QCallback = QCallback_action;
            
            try
            {
                App.Control = new QuintEngine.QuintEngine(QCallback); 
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
           

            IEngine = new QuintInterfaces.IQuintEngine();
            // App.control is passed by ref to LinkEngine, so the wrapper works on the same engine
            // control that is hosted in the window.
            IEngine.LinkEngine(ref QuintGUI.App.control);

            this.Resources.Add("ISceneControlKey", IEngine.SceneControl);

            IEngine.SceneControl.ResetView();

        }

        private void ZoomInRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            
            // After zooming, the slider is synchronised through the same path the engine callback
            // uses. ZoomSliderC_ValueChanged then writes back the same value: with Zoom 5 the
            // slider becomes -5, and the handler sets Zoom to -(-5), which is 5.
            IEngine.SceneControl.ZoomIn();

            QCallback_action(IEngine.SceneControl.Zoom, 11);
            
            IEngine.ForceInvalidate();

            
            

        }

        private void ZoomOutRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            
            IEngine.SceneControl.ZoomOut();



            

            QCallback_action(IEngine.SceneControl.Zoom, 11);
     
            IEngine.ForceInvalidate();

                       

        }

        
        /// <summary>
        /// Receives both engine callbacks and the zoom buttons' calls. Only param 11 is handled,
        /// and it sets the slider to the negated value; every other param is ignored.
        /// </summary>
        private void QCallback_action(float value, int param)
        {
            switch (param)
            {
                case 11:

                    ZoomSliderC.Value = -value;

                    

                    break;

            }
        }



        /// <summary>
        /// Gives the list keyboard focus whenever the pointer enters it.
        /// </summary>
        private void ObjectsListbox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as ListView).Focus();
        }
        

        

        
        /// <summary>
        /// Clears any flicker, looks up the object whose ID is the button's DataContext string, and
        /// centres the view on it. First throws when no object has that ID.
        /// </summary>
        private void LWI_Center(object sender, RoutedEventArgs e)
        {
            IEngine.Flicker_ClearList();


            string id = (sender as Button).DataContext as string;

            IObject obj = (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).First(o => o.ID == id);

            if (obj != null) obj.Centerize();




            
            
            
        }
        /// <summary>
        /// Mouse-event overload, called from CrossButton_Click on a right click.
        /// </summary>
        private void LWI_Center(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IEngine.Flicker_ClearList();


            string id = (sender as Button).DataContext as string;

            IObject obj = (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).First(o => o.ID == id);

            if (obj != null) obj.Centerize();




            
        }
        


        /// <summary>
        /// Starts the flicker effect on the object named by the button's DataContext. The current
        /// transparency is saved in PTransparency before Flicker runs, together with the effect's
        /// FAmbient and FTransparency values.
        /// </summary>
        private void LWI_Flicker(object sender, RoutedEventArgs e)
        {
           

            IEngine.SceneControl.MouseStop = false;


            string id = (sender as Button).DataContext as string;

            IObject obj = (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).First(o => o.ID == id);

            if (obj != null)
            {
                obj.Visual.FAmbient = new float[] { 0.5f, 1, 1, 1 };
                obj.Visual.FTransparency = 1;
                obj.Visual.PTransparency = obj.Visual.Transparency;



                obj.Flicker();
            }

            



        }
        /// <summary>
        /// Mouse-event overload, called from CrossButton_Click on a left click. Unlike the routed
        /// overload, it leaves FTransparency as it was.
        /// </summary>
        private void LWI_Flicker(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           

            

            IEngine.SceneControl.MouseStop = false;


            string id = (sender as Button).DataContext as string;

            IObject obj = (this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection).First(o => o.ID == id);

            if (obj != null)
            {
                obj.Visual.FAmbient = new float[] { 0.5f, 1, 1, 1 };

                obj.Visual.PTransparency = obj.Visual.Transparency;



                obj.Flicker();
            }



        }
        
        


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IEngine.SceneControl.Perspective();
        }

        /// <summary>
        /// Restores camera, properties and materials to their defaults and redraws. Both load paths
        /// call it after a model is in place.
        /// </summary>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            IEngine.SceneControl.ResetView();
            
            IEngine.SetDefaultProperties();
            IEngine.SetDefaultMaterials();

            IEngine.ForceInvalidate();

        }

        /// <summary>
        /// The menu item's header text is the percentage. "40", for example, becomes a global
        /// transparency of 0.4. A header that does not parse leaves iTrans at 0, which passes the
        /// range check.
        /// </summary>
        private void Set_Transparency_Click(object sender, RoutedEventArgs e)
        {

            int iTrans;
            string Value = (sender as MenuItem).Header.ToString();



            int.TryParse(Value, out iTrans);

            if (iTrans >100 || iTrans < 0)
            {
                System.Windows.MessageBox.Show("Value should be 0< ... <100 and contain only numeric symbols");
            }
            else
            {

                IEngine.SetGlobalTransparency(iTrans / 100f);

                IEngine.ForceInvalidate();
            }
        }

        
        
        /// <summary>
        /// Applies one chosen colour as the ambient of every object. Each object gets its own
        /// array. Channels are scaled from 0 to 255 into 0 to 1, so R 128 becomes about 0.502. The
        /// redraw and the collection also run when the dialog is cancelled.
        /// </summary>
        private void Set_Color_Click(object sender, RoutedEventArgs e)
        { 

            System.Windows.Forms.ColorDialog CompleteColorDialog = new System.Windows.Forms.ColorDialog();
            
            CompleteColorDialog.FullOpen = true;
            
            if (CompleteColorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                IEngine.Flicker_ClearList();

                foreach (IObject obj in this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection)
                {

                    float[] input = new float[3];
                    input[0] = CompleteColorDialog.Color.R / 255f;
                    input[1] = CompleteColorDialog.Color.G / 255f;
                    input[2] = CompleteColorDialog.Color.B / 255f;



                    obj.Ambient = input;
                    obj.ShowAmbient = obj.Ambient;

                }



            }

            IEngine.ForceInvalidate();

            GC.Collect();

        }

        /// <summary>
        /// Copies the live state of each list object into its node by exact, case-sensitive ID,
        /// then writes nodes, groups and both flags to the chosen XML file. Setting
        /// overrideMaterial makes the ApplyList methods restore these colours on the next load.
        /// </summary>
        public void  Save_XML_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            dlg.Filter = "Xml files |*.xml";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //add extern
                foreach (IExternNode n in nodelist)
                {
                    foreach (IObject o in ObjectsListbox.Items)
                    {
                        if (n.ID == o.ID)
                        {

                            n.overrideMaterial = true;

                            n.transparency = o.Transparency;

                            n.ambient[0] = o.Ambient[0];
                            n.ambient[1] = o.Ambient[1];
                            n.ambient[2] = o.Ambient[2];

                            n.specular[0] = o.Specular[0];
                            n.specular[1] = o.Specular[1];
                            n.specular[2] = o.Specular[2];

                            n.hidden = o.Hidden;

                            n.rLayer = o.RLayer;

                        }
                    }
                }

                FileIO.ProjectReader.WriteXml(dlg.FileName, nodelist, groupNodes, App.UseDefaultTransparency, UseTextures);



            }
        }

        /// <summary>
        /// Same copy-back and write as the dialog version, to a path given by the caller.
        /// </summary>
        public void Save_XML_Click(string path)
        {
            //add extern
            foreach (IExternNode n in nodelist)
            {
                foreach (IObject o in ObjectsListbox.Items)
                {
                    if (n.ID == o.ID)
                    {

                        n.overrideMaterial = true;

                        n.transparency = o.Transparency;

                        n.ambient[0] = o.Ambient[0];
                        n.ambient[1] = o.Ambient[1];
                        n.ambient[2] = o.Ambient[2];

                        n.specular[0] = o.Specular[0];
                        n.specular[1] = o.Specular[1];
                        n.specular[2] = o.Specular[2];

                        n.hidden = o.Hidden;

                        n.rLayer = o.RLayer;

                    }
                }
            }

            FileIO.ProjectReader.WriteXml(path, nodelist, groupNodes, App.UseDefaultTransparency, UseTextures);


        }



        /// <summary>
        /// Edits the selected object's ambient colour in place. The dialog starts from the current
        /// colour scaled by 255 and truncated, so 0.5 becomes 127. ShowAmbient is then pointed at
        /// the same Ambient array.
        /// </summary>
        private void Button_PickColor(object sender, RoutedEventArgs e)
        {
            if ((this.ObjectsListbox.SelectedItem as IObject) != null)
            {
                IEngine.Flicker_ClearList();

                System.Windows.Forms.ColorDialog CompleteColorDialog = new System.Windows.Forms.ColorDialog();

                CompleteColorDialog.FullOpen = true;

                CompleteColorDialog.Color = System.Drawing.Color.FromArgb((int)((this.ObjectsListbox.SelectedItem as IObject).Ambient[0] * 255),
                                                                          (int)((this.ObjectsListbox.SelectedItem as IObject).Ambient[1] * 255),
                                                                          (int)((this.ObjectsListbox.SelectedItem as IObject).Ambient[2] * 255));

                if (CompleteColorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    (this.ObjectsListbox.SelectedItem as IObject).Ambient[0] = CompleteColorDialog.Color.R / 255f;
                    (this.ObjectsListbox.SelectedItem as IObject).Ambient[1] = CompleteColorDialog.Color.G / 255f;
                    (this.ObjectsListbox.SelectedItem as IObject).Ambient[2] = CompleteColorDialog.Color.B / 255f;

                    (this.ObjectsListbox.SelectedItem as IObject).ShowAmbient = (this.ObjectsListbox.SelectedItem as IObject).Ambient;


                }

                
                IEngine.ForceInvalidate();

            }
        }

        /// <summary>
        /// Specular counterpart of Button_PickColor, seeded from the specular colour. Unlike that
        /// method, it does not clear the flicker list, and ShowAmbient is taken from Ambient.
        /// </summary>
        private void Button_PickColorS(object sender, RoutedEventArgs e)
        {
            if ((this.ObjectsListbox.SelectedItem as IObject) != null)
            {


                System.Windows.Forms.ColorDialog CompleteColorDialog = new System.Windows.Forms.ColorDialog();

                CompleteColorDialog.FullOpen = true;

                CompleteColorDialog.Color = System.Drawing.Color.FromArgb((int)((this.ObjectsListbox.SelectedItem as IObject).Specular[0]*255), (int)((this.ObjectsListbox.SelectedItem as IObject).Specular[1]*255), (int)((this.ObjectsListbox.SelectedItem as IObject).Specular[2]*255));

                if (CompleteColorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    (this.ObjectsListbox.SelectedItem as IObject).Specular[0] = CompleteColorDialog.Color.R / 255f;
                    (this.ObjectsListbox.SelectedItem as IObject).Specular[1] = CompleteColorDialog.Color.G / 255f;
                    (this.ObjectsListbox.SelectedItem as IObject).Specular[2] = CompleteColorDialog.Color.B / 255f;

                    (this.ObjectsListbox.SelectedItem as IObject).ShowAmbient = (this.ObjectsListbox.SelectedItem as IObject).Ambient;


                }

                IEngine.ForceInvalidate();

            }
        }

        /// <summary>
        /// On a left click on a colour swatch: if the object is flickering, only the flicker list
        /// is cleared. Otherwise the flicker list is cleared and the chosen colour becomes both
        /// Ambient and Specular. A right click only clears the flicker list.
        /// </summary>
        private void Rectangle_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {

                IObject obj = ((sender as System.Windows.Shapes.Rectangle).DataContext as IObject);


                if(!IEngine.Flicker_ContainsID(obj.ID))
                {
                    IEngine.Flicker_ClearList();

                    System.Windows.Forms.ColorDialog CompleteColorDialog = new System.Windows.Forms.ColorDialog();

                    CompleteColorDialog.FullOpen = true;

                    CompleteColorDialog.Color = System.Drawing.Color.FromArgb((int)(obj.Ambient[0] * 255),
                                                                              (int)(obj.Ambient[1] * 255),
                                                                              (int)(obj.Ambient[2] * 255));

                    if (CompleteColorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        


                        // Two separate arrays keep Ambient and Specular from sharing one instance,
                        // so a later edit to one leaves the other alone.
                        float[] temp = new float[3];
                        float[] temp2 = new float[3];

                        temp[0] = CompleteColorDialog.Color.R / 255f;
                        temp[1] = CompleteColorDialog.Color.G / 255f;
                        temp[2] = CompleteColorDialog.Color.B / 255f;

                        temp2[0] = CompleteColorDialog.Color.R / 255f;
                        temp2[1] = CompleteColorDialog.Color.G / 255f;
                        temp2[2] = CompleteColorDialog.Color.B / 255f;

                        (((sender as System.Windows.Shapes.Rectangle).DataContext as IObject)).Ambient = temp;
                        (((sender as System.Windows.Shapes.Rectangle).DataContext as IObject)).Specular = temp2;

                        (((sender as System.Windows.Shapes.Rectangle).DataContext as IObject)).ShowAmbient = (((sender as System.Windows.Shapes.Rectangle).DataContext as IObject)).Ambient;
                    }

                }
                else
                {
                    IEngine.Flicker_ClearList();
                }

                

                
                IEngine.ForceInvalidate();

                GC.Collect();
            }

            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                IEngine.Flicker_ClearList();

                

                GC.Collect();
            }
            
        }

        public void ToggleRightPanelState()
        {
            RightExpander.IsExpanded = !RightExpander.IsExpanded;
        }

        /// <summary>
        /// Matches the Action&lt;int,int,int,int&gt; signature of loadedActions, so it can be
        /// queued. All four ints are ignored.
        /// </summary>
        public void ToggleRightPanelState4int(int miss, int miss2, int miss3, int miss4)
        {
            RightExpander.IsExpanded = !RightExpander.IsExpanded;
        }

        /// <summary>
        /// Before OnSourceInitialized has run, the saved Settings value stands in for the expander
        /// state.
        /// </summary>
        public bool RightPanel_IsExpanded()
        {
            if (loadedFlag == false)
            {
                return QuintGUI.Properties.Settings.Default.RightPanelExpanded;
            }
            
            return RightExpander.IsExpanded;
        }

        /// <summary>
        /// The panel is collapsed first, which raises the Collapsed handler and shrinks the window,
        /// and is then hidden.
        /// </summary>
        public void RightPanel_Lock()
        {
            if(RightPanel_IsExpanded()) ToggleRightPanelState();
            RightExpander.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void RightPanel_Unlock()
        {
            RightExpander.Visibility = System.Windows.Visibility.Visible;
        }

        public bool RightPanel_IsLocked()
        {
            return RightExpander.Visibility == System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the live bounds truncated to int once the window is loaded, and the saved
        /// Settings values before that.
        /// </summary>
        public void Window_GetValues(out int X,out int Y,out int width,out int height)
        {
            if (loadedFlag)
            {
                X = (int)this.Left;
                Y = (int)this.Top;

                width = (int)this.Width;

                height = (int)this.Height;
            }
            else
            {
                X = (int)QuintGUI.Properties.Settings.Default.Left;
                Y = (int)QuintGUI.Properties.Settings.Default.Top;

                width = (int)QuintGUI.Properties.Settings.Default.Width;

                height = (int)QuintGUI.Properties.Settings.Default.Height;
            }
        }

        /// <summary>
        /// Does nothing until the window is loaded. A value of -2 leaves that bound unchanged. X of
        /// -111 right-aligns the window in the primary working area: with a working area 1920 wide
        /// starting at 0 and a window 600 wide, Left becomes 1320.
        /// </summary>
        public void Window_SetValues(int X, int Y, int width, int height)
        {
            if (loadedFlag)
            {
                if (X != -2)
                {
                    if (X == -111)
                    {
                        Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width + System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left - this.Width;
                    }
                    else
                    {
                        this.Left = X;
                    }
                }
                
                if(Y != -2) this.Top = Y;

                if (width != -2)
                {
                    this.Width = width;
                }
               
                if (height != -2) this.Height = height;

                
                
            }
        }

        public bool Window_IsLoaded { get { return loadedFlag; } }
        public bool Model_IsLoading { get { return loadingFlag; } }

        /// <summary>
        /// Width of the area that hosts the engine control.
        /// </summary>
        public double Window_WFH_Width()
        {

            return windowsFormsHost.ActualWidth;
        }


        /// <summary>
        /// Runs FreeMM, which already empties nodelist and groupNodes, so the loops below find
        /// nothing. The lists are then set to null, and the worker, the host and the engine are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            FreeMM();


            if (groupNodes != null)
            {
                foreach (IGroupNode g in groupNodes) g.Dispose();
                groupNodes = null;
            }

            if (nodelist != null)
            {

                foreach (IExternNode n in nodelist) n.Dispose();
                nodelist = null;

            }

            if (ObjectsListbox != null)
            {
                ObjectsListbox = null;
            }

            if (workerML != null)
            {
                workerML.Dispose();
                workerML = null;
            }


            this.windowsFormsHost.Dispose();


            IEngine.Dispose();
            IEngine = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Styles 0 to 3 select None, SingleBorderWindow, ThreeDBorderWindow and ToolWindow. Any
        /// other value leaves WindowStyle unchanged.
        /// </summary>
        public void Window_SetBorderStyle(int style)
        {
            switch (style)
            {
                case 0:
                    this.WindowStyle = System.Windows.WindowStyle.None;
                    break;

                case 1:
                    this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    break;

                case 2:
                    this.WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;
                    break;

                case 3:
                    this.WindowStyle = System.Windows.WindowStyle.ToolWindow;
                    break;
            }
        }

        /// <summary>
        /// The engine zoom is the negated slider value. The check skips the update while IEngine is
        /// null, which it is until InitView has run.
        /// </summary>
        private void ZoomSliderC_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
           if (this.IEngine != null)
            {
                this.IEngine.SceneControl.Zoom = (float)-e.NewValue;
                this.IEngine.ForceInvalidate();


                
            }
        }

        /// <summary>
        /// Saves the current engine image to the chosen file. ShowDialog returns a nullable bool,
        /// and .Value is true only when the user confirmed.
        /// </summary>
        private void ExportJPG_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog savedial = new Microsoft.Win32.SaveFileDialog();

            savedial.AddExtension = true;

            savedial.CheckFileExists = false;

            savedial.Filter = "JPEG files format|*.jpg";
            savedial.DefaultExt = "*.jpg";


            if (savedial.ShowDialog().Value)
            {
                this.PEngine.SaveScreenshot(savedial.FileName);
            }

        }

        /// <summary>
        /// A left click starts the flicker and a right click centres the view. Every other button
        /// does nothing.
        /// </summary>
        private void CrossButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case System.Windows.Input.MouseButton.Left:

                    LWI_Flicker(sender, e);
 
                    break;

                case System.Windows.Input.MouseButton.Middle:
                    break;

                case System.Windows.Input.MouseButton.Right:
                    LWI_Center(sender, e);

                    break;

                case System.Windows.Input.MouseButton.XButton1:
                    break;

                case System.Windows.Input.MouseButton.XButton2:
                    break;
            }

        }

        /// <summary>
        /// Switches textures only on meshes whose Texs array has more than one entry, following the
        /// menu item's check state.
        /// </summary>
        private void menu_usetextures_Click(object sender, RoutedEventArgs e)
        {
            foreach(Mesh m in QuintGUI.App.Control.Objects)
            {
                if(m.Texs.Length>1)
                    m.useTextures = (sender as MenuItem).IsChecked;
            }
            PEngine.ForceInvalidate();
        }

        /// <summary>
        /// Picks the first pack whose token or name equals lname without regard to case, and
        /// returns quietly when none matches. Object names are matched to pack entries ignoring
        /// case, group names by exact ID. The list is refreshed at the end to show the new names.
        /// </summary>
        public void ApplyLanguage(string lname)
        {
            LangPack choosenPack = packs.Find(P => P.LanguageToken.ToLower()==lname.ToLower() || P.LanguageName.ToLower()==lname.ToLower());
           

            if (choosenPack == null) return;
            
            LangNodeO templ;

            foreach (IObject o in this.TryFindResource("ObjectsCollectionKey") as IObjectsCollection)
            {



                templ = choosenPack.LanguageObjects.Find(A => A.ID.ToLower() == o.ID.ToLower());

                if (templ != null)
                {



                    o.VisibleName = templ.VisibleName;

                }
            }

            LangNodeG templg;

            foreach (IGroupNode g in groupsD)
            {
                templg = choosenPack.LanguageGroups.Find(A=>A.ID==g.ID);

                if (templg != null)
                {
                    g.VisibleName = templg.VisibleName;
                }
            }

            ObjectsListbox.Items.Refresh();
             
        }

        private void RightExpander_Collapsed_1(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Shifts the window left when the expanded panel plus the control button panel would pass
        /// the screen's right edge. For screen 0 with a working area 1920 wide, Left 1200, Width
        /// 800 and a panel 50 wide, the result is -130 and Left becomes 1070. Any exception is
        /// ignored.
        /// </summary>
        private void RightExpander_Expanded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                int X, Y, width, height;

                Window_GetValues(out X, out Y, out width, out height);


                int id = 0;

                if (X >= Screen.PrimaryScreen.Bounds.X && X < Screen.PrimaryScreen.Bounds.Width) id = 0; else id = Screen.AllScreens.Length > 1 ? 1 : 0;

                Screen ChoosenScreen = Screen.AllScreens[id];

                double newWidth = 0;

                if (id == 0)
                {
                    // When the working area starts to the right of the screen bounds, the full
                    // bounds width is used instead of the working area width.
                    if (Screen.AllScreens[0].WorkingArea.X > Screen.AllScreens[0].Bounds.X)
                        newWidth = ((double)Screen.AllScreens[id].Bounds.Width - Left - this.Width - CtrlButtonsPanel.ActualWidth);
                    else
                        newWidth = ((double)Screen.AllScreens[id].WorkingArea.Width - Left - this.Width - CtrlButtonsPanel.ActualWidth);
                        
                    
                }

                // On the second screen, the primary screen's bounds width is added, because Left
                // is measured from the primary screen's origin.
                if (id == 1)
                    if (Screen.AllScreens[1].WorkingArea.X > Screen.AllScreens[1].Bounds.X)
                        newWidth = ((double)Screen.AllScreens[0].Bounds.Width + ChoosenScreen.Bounds.Width - Left - this.Width - CtrlButtonsPanel.ActualWidth);
                    else
                        newWidth = ((double)Screen.AllScreens[0].Bounds.Width + ChoosenScreen.WorkingArea.Width - Left - this.Width - CtrlButtonsPanel.ActualWidth);

                

                // Only an overrun moves the window. A positive or zero result leaves Left as it
                // is.
                if (newWidth < 0)
                    Left += newWidth;
                
            }
            catch { }
            
        }

        /// <summary>
        /// Any slider change stops the flicker effect.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            IEngine.Flicker_ClearList();
        }

        /// <summary>
        /// Checking the button clears the flicker and flips sync_object, so the two stay in
        /// opposite states. ToggleButton_Unchecked does the same for unchecking.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            IEngine.Flicker_ClearList();
            this.sync_object.IsChecked = !(sync_object.IsChecked);
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            IEngine.Flicker_ClearList();
            this.sync_object.IsChecked = !(sync_object.IsChecked);
        }



        

        /// <summary>
        /// From perspective mode, the view is reset before Perspective is called again.
        /// </summary>
        private void menu_perspective_Click(object sender, RoutedEventArgs e)
        {
            if (QuintGUI.App.Control.EScene.Perspective)
            {
                IEngine.SceneControl.ResetView();
            }
            
            IEngine.SceneControl.Perspective();
        }

        private void Rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }


        /// <summary>
        /// Replaces only the sort by name ascending. The grouping stays, so the order applies
        /// within each group.
        /// </summary>
        public void List_SortAscendingBtn_Click(object sender, RoutedEventArgs e)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



            view.SortDescriptions.Clear();

           

            view.SortDescriptions.Add(new SortDescription("VisibleName", ListSortDirection.Ascending));

            GC.Collect();
        }

        /// <summary>
        /// Same as the ascending sort, by name descending.
        /// </summary>
        public void List_SortDescendingBtn_Click(object sender, RoutedEventArgs e)
        {
            

            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



            view.SortDescriptions.Clear();

            

            view.SortDescriptions.Add(new SortDescription("VisibleName", ListSortDirection.Descending));

            GC.Collect();
        }

        /// <summary>
        /// Sorting by Position brings back the order from the settings file that the load paths
        /// use.
        /// </summary>
        public void List_SortXmlBtn_Click(object sender, RoutedEventArgs e)
        {
            
            ICollectionView view = CollectionViewSource.GetDefaultView(this.FindResource("ObjectsCollectionKey"));



            view.SortDescriptions.Clear();



            view.SortDescriptions.Add(new SortDescription("Position", ListSortDirection.Ascending));

            GC.Collect();

        }

        /// <summary>
        /// Same reset as the reset button, followed by a collection.
        /// </summary>
        public void List_ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            Button_Reset_Click(sender, e);

            GC.Collect();
        }

        public void List_RebuildBtn_Click(object sender, RoutedEventArgs e)
        {
            ObjectsListbox.Items.Refresh();
            GC.Collect();

        }

        /// <summary>
        /// Counts the hidden and visible objects in the group named by the button's
        /// CommandParameter. When hidden is greater than or equal to visible, it shows them all;
        /// otherwise it hides them all. Three hidden and two visible shows all, and a tie of two
        /// and two also shows all. Only items in the list box are counted.
        /// </summary>
        private void GroupToggleButton_Click(object sender, RoutedEventArgs e)
        {

            int visiblemeshes = 0;
            int hiddenmeshes = 0;

            for (int i = 0; i < ObjectsListbox.Items.Count; i++)
                if ((ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).GroupName == (sender as Button).CommandParameter as string)
                {
                    if ((ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).Hidden) hiddenmeshes += 1; else visiblemeshes += 1;
                }

            if (hiddenmeshes >= visiblemeshes)
            {
                for (int i = 0; i < ObjectsListbox.Items.Count; i++)
                {
                    if ((ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).GroupName == (sender as Button).CommandParameter as string) (ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).Hidden = false;
                }
            }
            else
            {
                for (int i = 0; i < ObjectsListbox.Items.Count; i++)
                {
                    if ((ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).GroupName == (sender as Button).CommandParameter as string) (ObjectsListbox.Items[i] as QuintGUI.Objects.IObject).Hidden = true;
                }
            }

            GC.Collect();

        }

        private void VHImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void ToggleButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void ToggleButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void ToggleButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// base.OnClosed raises Closed, which runs MainWindow_Closed. The engine's contexts are
        /// destroyed after that.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {

            base.OnClosed(e);
            IEngine.DestroyContexts();



        }
    }
}
