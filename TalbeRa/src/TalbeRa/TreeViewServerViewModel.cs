/*
 * Wraps one TreeViewServer for a tree view and exposes its name, address, model and status. It
 * builds child view models for the server's cameras and maps when constructed. Childs joins both
 * child collections into one list, and ServerStatus writes straight through to the wrapped server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows.Data;
using System.Windows.Input;

namespace TalbeRa
{
	public class TreeViewServerViewModel : TreeViewItemViewModel
	{
		private readonly TreeViewServer _server;

		ObservableCollection<TreeViewCameraViewModel> _cameras = new ObservableCollection<TreeViewCameraViewModel>();

		public ObservableCollection<TreeViewCameraViewModel> Cameras
		{
			get
			{
				return this._cameras;
			}
		}

		ObservableCollection<TreeViewMapViewModel> _maps = new ObservableCollection<TreeViewMapViewModel>();

		public ObservableCollection<TreeViewMapViewModel> Maps
		{
			get { return _maps; }
		}

		/// <summary>
		/// Each get builds a new CompositeCollection whose containers point at the live Cameras and
		/// Maps collections. Cameras come before maps, and later changes to either collection show
		/// through.
		/// </summary>
		public IList Childs
		{
			get
			{
				CompositeCollection col = new CompositeCollection();
				col.Add(new CollectionContainer() { Collection = this.Cameras});
				col.Add(new CollectionContainer() { Collection = this.Maps});
				return col;
			}
		}


		/// <summary>
		/// Root-level variant, where the base receives a null parent. Both constructors set _server
		/// before calling LoadChildren, which reads it.
		/// </summary>
		public TreeViewServerViewModel(TreeViewServer server)
			: base(null, false)
		{
			Console.WriteLine("TreeViewServerViewModel server {0} parent is null", server.ServerName);
			this._server = server;
			this.LoadChildren();

			this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
		}

		public TreeViewServerViewModel(TreeViewServer server, TreeViewMainViewModel parentState)
			: base(parentState, false)
		{
			Console.WriteLine("TreeViewServerViewModel server {0} parent is {1}", server.ServerName, parentState);
			this._server = server;
			this.LoadChildren();

			this.TreeViewDeleteCommand = new TreeViewDeleteCommand();
		}


		public TreeViewServer Server
		{
			get
			{
				return this._server;
			}
		}

		public string ServerName
		{
			get
			{
				return this._server.ServerName;
			}
		}

		public string ServerAddr
		{
			get
			{
				return this._server.ServerAddr;
			}
		}
		public string ServerModel
		{
			get
			{
				return this._server.ServerModel;
			}
		}

		/// <summary>
		/// The setter writes to the wrapped server and raises ServerStatus only when the value
		/// differs, so setting the same status sends no notification.
		/// </summary>
		public int ServerStatus
		{
			get
			{
				return this._server.ServerStatus;
			}
			set
			{
				if (this._server.ServerStatus != value)
				{
					this._server.ServerStatus = value;
					this.OnPropertyChanged("ServerStatus");
				}
			}
		}

		/// <summary>
		/// Appends one view model per camera and per map, with this as parent. It does not clear
		/// the collections first, so each call adds to what is already there.
		/// </summary>
		protected override void LoadChildren()
		{
			if (this._server.Cameras.Count > 0)
			{
				foreach (TreeViewCamera tvm_camera in this._server.Cameras)
				{
					this._cameras.Add(new TreeViewCameraViewModel(tvm_camera, this));
				}
			}

			if (this._server.Maps.Count > 0)
			{
				foreach (TreeViewMap tvm_map in this._server.Maps)
				{
					this._maps.Add(new TreeViewMapViewModel(tvm_map, this));
				}


			}
		}


		public ICommand TreeViewDeleteCommand { get; set; }
	}
}
