/*
 * A tree view model for a map node whose children are camera and sub-map view models. Construction
 * is eager and recursive: each constructor calls LoadChildren, which wraps every camera and child
 * map of the TreeViewMap, and every child map's constructor does the same. The whole subtree
 * therefore exists once the top node is built. Childs merges both child lists for display, with
 * cameras first.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TalbeRa
{
    public class TreeViewMapViewModel : TreeViewItemViewModel
    {
        #region Fields

        private readonly TreeViewMap _map;
        /// <summary>
        /// Filled by LoadChildren. The getters below return these same instances, so callers can
        /// add to or remove from them.
        /// </summary>
        private ObservableCollection<TreeViewCameraViewModel> _cameras = new ObservableCollection<TreeViewCameraViewModel>();
        private ObservableCollection<TreeViewMapViewModel> _maps = new ObservableCollection<TreeViewMapViewModel>();

        #endregion // Fields
        public ObservableCollection<TreeViewCameraViewModel> Cameras
        {
            get
            {
                return _cameras;
            }
        }

        public ObservableCollection<TreeViewMapViewModel> Maps
        {
            get
            {
                return _maps;
            }
        }

        /// <summary>
        /// Builds a new CompositeCollection on every read. Its containers point at the live Cameras
        /// and Maps collections, so items added later still appear, with cameras listed before
        /// maps.
        /// </summary>
        public IList Childs
        {
            get
            {
                CompositeCollection list = new CompositeCollection();
                list.Add(new CollectionContainer() { Collection = Cameras });
                list.Add(new CollectionContainer() { Collection = Maps });
                return list;
            }
        }

        #region Constructors

        public TreeViewMapViewModel(TreeViewMap map)
            : base(null,false)
        {
            // The map is dereferenced for logging before it is stored, so a null map, or a null
            // parentState in the other constructors, throws.
            Console.WriteLine("TreeViewMapViewModel map {0} parent is null", map.MapName);
            _map = map;

            this.LoadChildren();

            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        public TreeViewMapViewModel(TreeViewMap map, TreeViewServerViewModel parentState)
            : base(parentState, false)
        {
            Console.WriteLine("TreeViewMapViewModel map {0} parent is {1}", map.MapName, parentState.ServerName);
            _map = map;

            this.LoadChildren();

            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        public TreeViewMapViewModel(TreeViewMap map, TreeViewMapViewModel parentState)
            : base(parentState, false)
        {
            Console.WriteLine("TreeViewMapViewModel map {0} parent is {1}", map.MapName, parentState.MapName);
            _map = map;

            this.LoadChildren();

            this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
        }

        #endregion // Constructors

        #region Properties

        public string MapName
        {
            get { return _map.MapName; }
        }

        #endregion // Properties
         
        #region Load_Children

        /// <summary>
        /// Appends without clearing, so it must run only once per instance, as each constructor
        /// does. _map.Cameras and _map.Maps must be non-null. A map that contains itself at any
        /// depth would recurse without end. Each child receives this node as its parent.
        /// </summary>
        protected override void LoadChildren()
        {
            foreach (TreeViewCamera c in _map.Cameras)
            {
                    _cameras.Add(new TreeViewCameraViewModel(c, this));
            }

            foreach (TreeViewMap m in _map.Maps)
            {
                    _maps.Add(new TreeViewMapViewModel(m, this));
            }
        }
        #endregion // Load_Children

        /// <summary>
        /// The property is settable, so a caller may replace the command that each constructor
        /// creates.
        /// </summary>
        public ICommand TreeViewDeleteCommand { get; set; }
    }
}
