/*
 * Builds nodes for a WPF tree view from the file system. AddDirectoryAndFileNodes takes an
 * existing node and a folder, checks through DirectoryAccessible that the folder can be read
 * within three seconds, then appends one node per subfolder and one per recognized project file to
 * that node's ChildItems. Folders whose full path contains the marker substring get the
 * project-folder icon and an extra level of child folders, and GetFileIconPath maps extensions to
 * icon resources. Every node points back to its parent through ParentItem, which HierarchicalLevel
 * walks to find the node's depth.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Form.Model
{
	public class TreeViewItem : INotifyPropertyChanged
	{
		public delegate void TreeViewItemDoubleClicked(TreeViewItem sender);

		public int Id
		{
		get;
		set;
		}

		public string Label
		{
		get;
		set;
		}

		public bool IsArrowHidden
		{
		get;
		set;
		}

		public string ImageUri
		{
		get;
		set;
		}

		public string Path
		{
		get;
		set;
		}

		public string Type
		{
		get;
		set;
		}

		public bool IsSelected
		{
		get;
		set;
		}

		public bool IsExpanded
		{
		get;
		set;
		}

		public bool IsRightDown
		{
		get;
		set;
		}

		public Sheet Sheet
		{
		get;
		set;
		}

		public TreeViewItem ParentItem
		{
		get;
		set;
		}

		/// <summary>
		/// Counts ancestors by following ParentItem until null, so a root node is level 0 and its
		/// child is level 1; the value is recomputed on every read.
		/// </summary>
		public int HierarchicalLevel
		{
			get
			{
				int num = 0;
				TreeViewItem parent = ParentItem;
				while (parent != null)
				{
					parent = parent.ParentItem;
					num++;
				}
				return num;
			}
		}

		public TreeViewItemDoubleClicked DoubleClicked
		{
		get;
		set;
		}

		public BindableCollection<TreeViewItem> ChildItems
		{
		get;
		set;
		}

		/// <summary>
		/// Text of the node in a menu tree (sheets and their pages), and the text of the menu it
		/// sits under.
		/// </summary>
		public string MenuName
		{
		get;
		set;
		}

		public string ParentMenuName
		{
		get;
		set;
		}

		/// <summary>
		/// The children under the name the menu trees use; the same collection as ChildItems.
		/// </summary>
		public BindableCollection<TreeViewItem> Items
		{
			get => ChildItems;
			set => ChildItems = value;
		}

		/// <summary>
		/// True for a leaf, a node without children.
		/// </summary>
		public bool IsLastChild => ChildItems == null || ChildItems.Count == 0;

		/// <summary>
		/// The check box of the node in a tree with check boxes.
		/// </summary>
		public bool IsChecked
		{
		get;
		set;
		}

		/// <summary>
		/// Every node starts with an empty, non-null child collection, so children can be added
		/// without a null check.
		/// </summary>
		public TreeViewItem()
		{
			ChildItems = new BindableCollection<TreeViewItem>();
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			this.PropertyChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// Runs the existence check and a full listing of the folder on a thread-pool task, so a
		/// slow or unreachable path blocks the caller for at most timeoutMs; any exception inside
		/// the task, such as denied access, yields false.
		/// </summary>
		public static bool DirectoryAccessible(string directory, int timeoutMs = 3000)
		{
			System.Threading.Tasks.Task<bool> t = System.Threading.Tasks.Task.Factory.StartNew(delegate
			{
				try
				{
					if (!Directory.Exists(directory))
					{
						return false;
					}
					new DirectoryInfo(directory).GetFileSystemInfos();
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			});
			// A negative timeout is clamped to zero, so -5 waits not at all and returns false
			// unless the task has already finished; on timeout the task keeps running in the
			// background.
			if (t.Wait(Math.Max(timeoutMs, 0)))
			{
				return t.Result;
			}
			return false;
		}

		/// <summary>
		/// Appends subfolder nodes first, then nodes for .edb, .edz, .pptx and .xlsx files directly
		/// in directory. Nodes are added as soon as they are built, so if a later step throws, the
		/// final catch ends the listing silently and keeps what was already added.
		/// </summary>
		public static void AddDirectoryAndFileNodes(TreeViewItem node, string directory)
		{
			if (!DirectoryAccessible(directory, 3000))
			{
				return;
			}
			try
			{
				string[] directories = Directory.GetDirectories(directory);
				foreach (string text in directories)
				{
					if (text.StartsWith("."))
					{
						continue;
					}
					DirectoryInfo directoryInfo = new DirectoryInfo(text);
					if (!directoryInfo.Attributes.HasFlag(FileAttributes.System) && !directoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
					{
						DirectoryInfo[] directories2 = directoryInfo.GetDirectories();
						IOrderedEnumerable<DirectoryInfo> source = from d in directories2
							orderby d.Name
							select d;
						// Only files whose attributes equal Directory, Normal or Archive exactly
						// are counted; a read-only archived file (ReadOnly | Archive) fails all
						// three tests.
						IEnumerable<FileInfo> source2 = (from f in directoryInfo.GetFiles()
							orderby f.Name
							select f).Where((FileInfo file) => file.Attributes == FileAttributes.Directory || file.Attributes == FileAttributes.Normal || file.Attributes == FileAttributes.Archive);
						int num = source.Count();
						int num2 = source2.Count();
						string name = directoryInfo.Name;
						// A marker folder always shows an expand arrow; any other folder hides it
						// when it has no subfolders, even if it holds files.
						TreeViewItem treeViewItem = new TreeViewItem
						{
							Path = directoryInfo.FullName,
							Label = name,
							ParentItem = node,
							IsArrowHidden = (!directoryInfo.FullName.Contains("项目目录") && num <= 0),
							ImageUri = (directoryInfo.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
						};
						// The non-hidden, non-system subfolders of a marker folder become
						// grandchildren of node at once, except those that directly contain an
						// .edb file.
						if (directoryInfo.FullName.Contains("项目目录"))
						{
							string[] directories3 = Directory.GetDirectories(directoryInfo.FullName);
							for (int j = 0; j < directories3.Length; j++)
							{
								if (directories3[j].StartsWith("."))
								{
									continue;
								}
								DirectoryInfo directoryInfo2 = new DirectoryInfo(directories3[j]);
								if (directoryInfo2.Attributes.HasFlag(FileAttributes.System) || directoryInfo2.Attributes.HasFlag(FileAttributes.Hidden))
								{
									continue;
								}
								string text2 = directories3[j];
								// directories3[j] is already a full path, so Path.Combine returns
								// it unchanged.
								string path = System.IO.Path.Combine(directory, text2);
								if (!Directory.Exists(path))
								{
									continue;
								}
								string[] files = Directory.GetFiles(path);
								if (files.Any((string file) => file.EndsWith(".edb")))
								{
									continue;
								}
								string name2 = directoryInfo2.Name;
								TreeViewItem treeViewItem2 = new TreeViewItem
								{
									Path = directoryInfo2.FullName,
									Label = name2,
									ParentItem = treeViewItem,
									IsArrowHidden = (!directoryInfo2.FullName.Contains("项目目录") && num > 0),
									ImageUri = (directoryInfo2.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
								};
								treeViewItem.ChildItems.Add(treeViewItem2);
							}
						}
						else
						{
							int num3 = num + num2;
							// A folder that is empty by these counts, inside a listed directory
							// whose path contains the marker, is shown as a project folder with an
							// arrow.
							if (directory.Contains("项目目录") && num3 <= 0)
							{
								treeViewItem.IsArrowHidden = false;
								treeViewItem.ImageUri = "/DrawAuto;component/assets/images/TreeView/projectdir.ico";
							}
							string[] directories4 = Directory.GetDirectories(directoryInfo.FullName);
							// text3 ends as the name of the last .edb file found directly in
							// directory, in enumeration order, or stays empty.
							string text3 = "";
							string[] files2 = Directory.GetFiles(directory);
							for (int k = 0; k < files2.Length; k++)
							{
								FileInfo fileInfo = new FileInfo(files2[k]);
								if (fileInfo.Extension == ".edb")
								{
									text3 = System.IO.Path.GetFileName(fileInfo.FullName.ToString());
								}
							}
							string[] array = directories4;
							for (int l = 0; l < array.Length; l++)
							{
								if (array[l].StartsWith("."))
								{
									continue;
								}
								DirectoryInfo directoryInfo3 = new DirectoryInfo(array[l]);
								if (directoryInfo3.Attributes.HasFlag(FileAttributes.System) || directoryInfo3.Attributes.HasFlag(FileAttributes.Hidden))
								{
									continue;
								}
								string text4 = treeViewItem.Path.Split(System.IO.Path.DirectorySeparatorChar).Last();
								string name3 = directoryInfo3.Name;
								TreeViewItem treeViewItem3 = new TreeViewItem
								{
									Label = (text4.Equals(name3) ? (name3 + " " + text3) : ((!text4.Equals(text3)) ? name3 : (name3 + " " + text3))),
									Path = directoryInfo3.FullName,
									ParentItem = treeViewItem,
									ChildItems = new BindableCollection<TreeViewItem>(),
									IsArrowHidden = (!directoryInfo3.FullName.Contains("项目目录") && num > 0),
									ImageUri = (directoryInfo3.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
								};
								// Only subfolders whose path contains the marker and that hold no
								// .edb file are added; any other subfolder's node is discarded.
								if (directoryInfo3.FullName.Contains("项目目录"))
								{
									string path2 = System.IO.Path.Combine(directory, array[l]);
									if (Directory.Exists(path2))
									{
										string[] files3 = Directory.GetFiles(path2);
										if (files3.Any((string file) => file.EndsWith(".edb")))
										{
											continue;
										}
									}
									treeViewItem.ChildItems.Add(treeViewItem3);
								}
							}
						}
						node.ChildItems.Add(treeViewItem);
					}
					else
					{
						// System or hidden folders are still listed, with no icon and a visible
						// arrow, since IsArrowHidden defaults to false.
						TreeViewItem parentItem = new TreeViewItem
						{
							Path = directoryInfo.FullName,
							Label = directoryInfo.Name,
							ParentItem = node
						};
						node.ChildItems.Add(parentItem);
					}
				}
				string[] files4 = Directory.GetFiles(directory);
				foreach (string text5 in files4)
				{
					FileInfo fileInfo2 = new FileInfo(text5);
					TreeViewItem treeViewItem4 = new TreeViewItem
					{
						Label = System.IO.Path.GetFileName(fileInfo2.FullName.ToString()),
						Path = fileInfo2.FullName.ToString(),
						Type = "",
						ImageUri = GetFileIconPath(fileInfo2.Extension),
						ParentItem = node,
						IsRightDown = false
					};
					// The match is case-sensitive, so ".XLSX" falls to default. Only these four
					// types are added to node; the rest are built but never added.
					switch (fileInfo2.Extension.TrimStart('.'))
					{
					case "edb":
						treeViewItem4.Type = "edb";
						node.ChildItems.Add(treeViewItem4);
						break;
					case "edz":
						treeViewItem4.Type = "edz";
						node.ChildItems.Add(treeViewItem4);
						break;
					case "pptx":
						treeViewItem4.Type = "pptx";
						node.ChildItems.Add(treeViewItem4);
						break;
					case "xlsx":
						treeViewItem4.Type = "xlsx";
						node.ChildItems.Add(treeViewItem4);
						break;
					case "ico":
						treeViewItem4.IsArrowHidden = false;
						break;
					case "pdf":
						treeViewItem4.IsArrowHidden = false;
						break;
					default:
						treeViewItem4.IsArrowHidden = false;
						break;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Case-sensitive match on the extension with its dot: ".PDF", an empty string or null get
		/// the generic file icon, and .edz shares the .edb image.
		/// </summary>
		public static string GetFileIconPath(string fileExt)
		{
			if (fileExt != null)
			{
				switch (fileExt)
				{
				case ".pptx":
					return "/DrawAuto;component/assets/images/TreeView/pptx.ico";
				case ".pdf":
					return "/DrawAuto;component/assets/images/TreeView/pdf.ico";
				case ".xlsx":
					return "/DrawAuto;component/assets/images/TreeView/xlsx.ico";
				case ".ico":
					return "/DrawAuto;component/assets/images/TreeView/ico.ico";
				case ".edz":
				case ".edb":
					return "/DrawAuto;component/assets/images/TreeView/edb.png";
				}
			}
			return "/DrawAuto;component/assets/images/TreeView/file.ico";
		}
	}
}
