/*
 * A tree view model for one camera that reads its id, name, address and model from the wrapped
 * TreeViewCamera and writes status changes through to it. The constructors differ only in the
 * parent passed to the base class: none, a server or a map. Each constructor gives the item its
 * own TreeViewDeleteCommand.
 */
using System;
using System.Windows.Input;

namespace TalbeRa
{
    public class TreeViewCameraViewModel : TreeViewItemViewModel
    {
        #region Fields

        readonly TreeViewCamera _camera;

        #endregion // Fields

        #region Constructors

        public TreeViewCameraViewModel(TreeViewCamera camera)
            : base(null, false)
        {
            // The camera is dereferenced for logging before it is stored, so a null camera throws
            // here. The two constructors that take a parent likewise need a non-null parentState.
            Console.WriteLine("TreeViewCameraViewModel camera {0} parent is null", camera.CameraName);

             _camera = camera;
             this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        public TreeViewCameraViewModel(TreeViewCamera camera, TreeViewServerViewModel parentState)
            : base(parentState, false)
        {
            Console.WriteLine("TreeViewCameraViewModel camera {0} parent is {1}", camera.CameraName, parentState.ServerName);
             _camera = camera;
             this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        public TreeViewCameraViewModel(TreeViewCamera camera, TreeViewMapViewModel parentState)
            : base(parentState, false)
        {
            Console.WriteLine("TreeViewCameraViewModel camera {0} parent is {1}", camera.CameraName, parentState.MapName);
            _camera = camera;
            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        #endregion // Constructors

        #region Properties
        public int CameraId
        {
            get { return _camera.CameraId; }
        }

        public string CameraName
        {
            get { return _camera.CameraName; }
        }

        public string CameraAddr
        {
            get { return _camera.CameraAddr; }
        }

        public string CameraModel
        {
            get { return _camera.CameraModel; }
        }

        public int CameraStatus
        {
            get { return _camera.CameraStatus; }
            set
            {
                // Writes go to the wrapped TreeViewCamera object itself. The change is announced
                // only when the value differs: a status of 1 set to 1 raises nothing, while
                // setting it to 2 raises CameraStatus.
                if (_camera.CameraStatus != value)
                {
                    _camera.CameraStatus = value;
                    OnPropertyChanged("CameraStatus");
                }
            }
        }

        #endregion // Properties

        /// <summary>
        /// The property is settable, so a caller may replace the command that the constructor
        /// created.
        /// </summary>
        public ICommand TreeViewDeleteCommand { get; set; }
    }
}
