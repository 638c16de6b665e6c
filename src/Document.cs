/*
 * Holds one 3D title: a workspace with its lights, a renderer that draws or picks at a time
 * position scaled by DocumentLength into a 0 to 1 fraction, and a background renderer fed from
 * BackgroundSource. The constructor sets up the workspace and renderers and creates a temp folder
 * unique to this document. ShutDown releases the background renderer and deletes that folder. Undo
 * and redo work by saving the whole workspace to numbered files in that folder; _version, the two
 * version lists and the files must stay in step.
 */
using System;
using Api;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using Title3DAdapter;

namespace Document
{
    public class Document : IDocument, INotifyPropertyChanged, ITitle3DTitleChangedEvent
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event DocumentChangedEventHandler DocumentChangedEvent;
        public event DocumentChangedEventHandler UndoRedoChangedEvent;
        public event EventHandler<Api.Title3DTitleChangedEventArgs> Title3DTitleChangedEvent;
        /// <summary>
        /// Raises PropertyChanged only when something is subscribed; the property setters call it
        /// after the new value is stored.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private Api.AspectRatioEnum _aspectRatio = AspectRatioEnum.Ratio_16x9;
        public Api.AspectRatioEnum AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                _aspectRatio = value;
                OnPropertyChanged("AspectRatio");
            }
        }
        /// <summary>
        /// Lengths are in the same units as the render positions; DocumentLength clamps any
        /// assigned value into the range from _minLength to _maxLength.
        /// </summary>
        private double _documentLength = 10;
        private double _maxLength = 3600;
        private Title3DExtern.BackgroundRender _backgroundRender = new Title3DExtern.BackgroundRender();

        public bool QuerySaveFile { get; set; }
        public bool OrigionQuerySaveFile { get; set; }
        public string QuerySaveFilter { get; set; }
        public string QuerySaveInitialDirectory { get; set; }
        public string QuerySaveFileName { get; set; }
        public string OpenFile { get; set; }
        public string ParentApp { get; set; }
        public string BackgroundSource { get; set; }
        public double BackgroundOffset { get; set; }

        /// <summary>
        /// _version numbers the current state; the undo and redo lists hold earlier and later
        /// version numbers, each backed by a snapshot file from GetTempFileName.
        /// </summary>
        private uint _version;
        /// <summary>
        /// Picks the temp folder, so documents open at the same time keep their snapshot files
        /// apart.
        /// </summary>
        private uint _documentId;
        private List<uint> _undoList;
        private List<uint> _redoList;

        private Title3DWorkspace _workspace;   // workspace
        private Title3DRender _titleRender;    // render
        
        private double _minLength; // minimum document length
        public Document()
        {
            _version = 0;
            _undoList = new List<uint>();
            _redoList = new List<uint>();
            
            _titleRender = new Title3DRender();
            _titleRender.Init();

            _workspace = new Title3DWorkspace();
            // The first three lights are set up as directional lights, each with its own colour,
            // position and direction.
            Title3DLight light0 = _workspace.GetLight(0);
            light0.SetSourceType(LightSourceType.Light_Direction);
            light0.GetColor().SetDouble3(0.5529412, 0.51764709, 0.46274510);
            light0.GetPosition().SetDouble3(6.0, 4.0, -8.0);
            light0.GetDirection().SetDouble3(5.0964999, -0.219494, -0.31999999);
            Title3DLight light1 = _workspace.GetLight(1);
            light1.SetSourceType(LightSourceType.Light_Direction);
            light1.GetColor().SetDouble3(0.56862748, 0.59607846, 0.52156866);
            light1.GetPosition().SetDouble3(-6.0, 4.0, -8.0);
            light1.GetDirection().SetDouble3(0.60350102, 0.200506, 0.0);
            Title3DLight light2 = _workspace.GetLight(2);
            light2.SetSourceType(LightSourceType.Light_Direction);
            light2.GetColor().SetDouble3(0.36862746, 0.40784314, 0.57254905);
            light2.GetPosition().SetDouble3(-6.0, -4.0, -8.0);
            light2.GetDirection().SetDouble3(-1.2172101, 1.23356, 0.0);

            // switch off the fourth light
            Title3DLight light3 = _workspace.GetLight(3);
            light3.SetState(false);

            _workspace.GetAmbientLight().GetColor().SetDouble3(0.1f, 0.1f, 0.1f);
            
            // create a unique id for saving documents
            _documentId = Convert.ToUInt32(Math.Abs(System.DateTime.Now.GetHashCode()));
            // The id starts from the hash of the current time; if a folder for it already exists,
            // the id goes up by one until a free folder name is found.
            while(Directory.Exists(GetTempFolder(_documentId)))
            {
                ++_documentId;
            }
            // create the fold for temporary files
            Directory.CreateDirectory(GetTempFolder(_documentId));

            // create the background render
            _backgroundRender.Init();
        }

        public void ShutDown()
        {
            // shutdown the background
            _backgroundRender.ShutDown();

            // The recursive delete removes every undo and redo snapshot. The try block covers only
            // the background file, which is deleted too, so an IOException there is ignored.
            Directory.Delete(GetTempFolder(_documentId), true);
            try
            {
                if (!String.IsNullOrEmpty(BackgroundSource) && File.Exists(BackgroundSource))
                {
                    File.Delete(BackgroundSource);
                }
            }
            catch(IOException)
            {
            }
        }
        /// <summary>
        /// Draws only when UpdateSurface accepts the surface, otherwise returns false. The time
        /// position becomes a fraction of the length, for example position 5 in a document of
        /// length 10 renders at 0.5.
        /// </summary>
        public bool DoRender(IntPtr surface, bool isNewSurface, double position)
        {
            if (_titleRender.UpdateSurface(surface, isNewSurface))
            {
                _titleRender.ClearRenderView(0, 0, 0, 0);
                _titleRender.Render(_workspace, position/DocumentLength);
                _titleRender.Flush();
                return true;
            }
            return false;
        }

        // force the background time to the position
        public void SeekBgRender(double time)
        {
            _backgroundRender.Seek(time);
        }

        // play the background render from time to time
        public void PlayBgRender(double from, double to)
        {
            _backgroundRender.Play(from, to);
        }

        // set render params for decoding
        public void SetRenderBgParam(int width, int height, double position)
        {
            if (!String.IsNullOrEmpty(BackgroundSource))
            {
                // The parameters are set before the seek so that decoding starts at the requested
                // position.
                _backgroundRender.SetParam(new Title3DExtern.BgRenderParam(width, height, BackgroundSource, BackgroundOffset));
                _backgroundRender.Seek(position);
            }
        }

        // render the background to image in wpf
        public bool DoRenderBg(Image image, double position)
        {
            if (!String.IsNullOrEmpty(BackgroundSource) )
            {
                _backgroundRender.RenderToImage(image); 
            }

            // When nothing has been rendered into the image, a fully transparent black bitmap of
            // the control's size is made instead: Bgra32 uses 4 bytes per pixel, so 200 by 100
            // gives 80000 zero bytes and a stride of 800.
            if (image.Source == null)
            {
                int dx = (int)image.Width;
                int dy = (int)image.Height;
                byte[] pixels = new byte[dx * dy * 4];
                System.Windows.Media.Imaging.BitmapSource bs = System.Windows.Media.Imaging.BitmapSource.Create(dx, dy, 96, 96,
                      System.Windows.Media.PixelFormats.Bgra32, null, pixels, 4 * dx);
                image.Source = bs;
            }

            return true;
            
        }


        public int DoPick(double position, double xValue, double yValue)
        {
            // The workspace selection changes only on a hit; a negative index leaves it as it was
            // and is returned unchanged.
            int index = _titleRender.Pick(_workspace, position/DocumentLength, (int)xValue, (int)yValue, 10);
            if(index >=0 )
            {
                _workspace.SetSelectIndex(index);
            }
            return  index;
        }

        // Unproject data
        public void UnprojectToPlane(double xValue, double yValue, ref double xPostion, ref double yPostion, ref double zPostion)
        {
            _titleRender.UnprojectToPlane(_workspace, (int)xValue, (int)yValue, ref xPostion, ref yPostion, ref zPostion);
        }

        // query the engine
        public Title3DRender Title3DEngineEnv
        {
            get { return _titleRender;}
        }

        // query the workspace
        public Title3DWorkspace WorkSpace
        {
            get { return _workspace; }
        }

        // save the workspace
        public void Save(string path)
        {
            _workspace.SaveToMemoryFile(path);
        }

        public void Load(string path)
        {
            _workspace.LoadFromMemoryFile(path, false);

            // Title3DLoad is raised after every load, including the loads done by undo and redo.
            if (this.Title3DTitleChangedEvent != null)
            {
                this.Title3DTitleChangedEvent(this, new Title3DTitleChangedEventArgs(Api.Title3DTitleChangedAction.Title3DLoad, this));
            }
        }

        // notify the change
        private void OnWorkspaceChanged()
        {
            if (this.DocumentChangedEvent != null)
            {
                DocumentChangedEvent();
            }
        }

        public double DocumentLength
        {
            get { return _documentLength; }
            set
            {
                // The value is compared before clamping, so assigning the current value does
                // nothing. A new value is then clamped, for example 5000 is stored as 3600, and
                // listeners are notified.
                if (_documentLength != value)
                {
                    value = Math.Max(_minLength, value);
                    value = Math.Min(_maxLength, value);

                    _documentLength = value;
                    OnPropertyChanged("DocumentLength");
                }
            }
        }

        // Undo, Redo
        private string GetTempFolder(uint documentId)
        {
            // The path ends with a backslash so that GetTempFileName can append a file name
            // directly.
            return Path.GetTempPath() + "__3DTitle__TempDocument__" + documentId.ToString() + "\\";
        }
        private string GetTempFileName(uint documentId, uint version)
        {
            return GetTempFolder(documentId) + "__3DTitle__TempDocument__" + version.ToString();
        }
        /// <summary>
        /// Writes the current state under the current version number and replaces any older file
        /// with that name.
        /// </summary>
        private void LogCurVersionDocument()
        {
            string name = GetTempFileName(_documentId, _version);
            if (File.Exists(name))
            {
                File.Delete(name);
            }
            Save(name);
        }
        
        private void NotifyUndoRedoChanged()
        {
            if (this.UndoRedoChangedEvent != null)
            {
                UndoRedoChangedEvent();
            }
        }
        /// <summary>
        /// Call before each edit. At version 0 this saves file 0, clears redo because a new edit
        /// makes those states unreachable, pushes 0 onto undo and moves _version to 1.
        /// </summary>
        public void PrepareDoAction()
        {
            LogCurVersionDocument();
            RedoList.Clear();
            UndoList.Add(_version++);
            NotifyUndoRedoChanged();
        }
        public bool UndoOne()
        {
            // Returns false without changing anything when the list is empty or the snapshot file
            // is missing.
            if (UndoList.Count == 0) return false;
            uint version = UndoList[UndoList.Count - 1];
            string name = GetTempFileName(_documentId, version);
            if (!File.Exists(name)) return false;

            // The current state is saved before loading so that redo can return to it. For
            // example, at version 1 with undo holding 0, this saves file 1, pushes 1 onto redo,
            // loads file 0 and sets _version to 0.
            LogCurVersionDocument();
            RedoList.Add(_version);
            Load(name);
            UndoList.RemoveAt(UndoList.Count - 1);
            _version = version;
            NotifyUndoRedoChanged();
            OnWorkspaceChanged();
            return true;
        }
        /// <summary>
        /// Mirrors UndoOne with the lists swapped: the current state is saved and pushed onto undo,
        /// then the last redo version is loaded and becomes _version.
        /// </summary>
        public bool RedoOne()
        {
            if (RedoList.Count == 0) return false;
            uint version = RedoList[RedoList.Count - 1];
            string name = GetTempFileName(_documentId, version);
            if (!File.Exists(name)) return false;

            LogCurVersionDocument();
            UndoList.Add(_version);
            Load(name);
            RedoList.RemoveAt(RedoList.Count - 1);
            _version = version;
            NotifyUndoRedoChanged();
            OnWorkspaceChanged();
            return true;
        }
        /// <summary>
        /// Both lists are returned as the live mutable lists, so callers that change them also
        /// change what undo and redo will load.
        /// </summary>
        public IList<uint > UndoList
        {
            get { return _undoList; }
        }
        public IList<uint> RedoList
        {
            get { return _redoList; }
        }           

    }
}
