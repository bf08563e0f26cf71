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
				int level = 0;
				TreeViewItem parent = ParentItem;
				while (parent != null)
				{
					parent = parent.ParentItem;
					level++;
				}
				return level;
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
			System.Threading.Tasks.Task<bool> accessCheck = System.Threading.Tasks.Task.Factory.StartNew(delegate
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
			if (accessCheck.Wait(Math.Max(timeoutMs, 0)))
			{
				return accessCheck.Result;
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
				foreach (string subfolderPath in directories)
				{
					if (subfolderPath.StartsWith("."))
					{
						continue;
					}
					DirectoryInfo directoryInfo = new DirectoryInfo(subfolderPath);
					if (!directoryInfo.Attributes.HasFlag(FileAttributes.System) && !directoryInfo.Attributes.HasFlag(FileAttributes.Hidden))
					{
						DirectoryInfo[] childFolders = directoryInfo.GetDirectories();
						IOrderedEnumerable<DirectoryInfo> sortedChildFolders = from d in childFolders
							orderby d.Name
							select d;
						// Only files whose attributes equal Directory, Normal or Archive exactly
						// are counted; a read-only archived file (ReadOnly | Archive) fails all
						// three tests.
						IEnumerable<FileInfo> listedFiles = (from f in directoryInfo.GetFiles()
							orderby f.Name
							select f).Where((FileInfo file) => file.Attributes == FileAttributes.Directory || file.Attributes == FileAttributes.Normal || file.Attributes == FileAttributes.Archive);
						int childFolderCount = sortedChildFolders.Count();
						int listedFileCount = listedFiles.Count();
						string folderName = directoryInfo.Name;
						// A marker folder always shows an expand arrow; any other folder hides it
						// when it has no subfolders, even if it holds files.
						TreeViewItem folderNode = new TreeViewItem
						{
							Path = directoryInfo.FullName,
							Label = folderName,
							ParentItem = node,
							IsArrowHidden = (!directoryInfo.FullName.Contains("项目目录") && childFolderCount <= 0),
							ImageUri = (directoryInfo.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
						};
						// The non-hidden, non-system subfolders of a marker folder become
						// grandchildren of node at once, except those that directly contain an
						// .edb file.
						if (directoryInfo.FullName.Contains("项目目录"))
						{
							string[] childFolderPaths = Directory.GetDirectories(directoryInfo.FullName);
							for (int j = 0; j < childFolderPaths.Length; j++)
							{
								if (childFolderPaths[j].StartsWith("."))
								{
									continue;
								}
								DirectoryInfo childFolder = new DirectoryInfo(childFolderPaths[j]);
								if (childFolder.Attributes.HasFlag(FileAttributes.System) || childFolder.Attributes.HasFlag(FileAttributes.Hidden))
								{
									continue;
								}
								string childFolderPath = childFolderPaths[j];
								// childFolderPaths[j] is already a full path, so Path.Combine returns
								// it unchanged.
								string path = System.IO.Path.Combine(directory, childFolderPath);
								if (!Directory.Exists(path))
								{
									continue;
								}
								string[] childFiles = Directory.GetFiles(path);
								if (childFiles.Any((string file) => file.EndsWith(".edb")))
								{
									continue;
								}
								string childName = childFolder.Name;
								TreeViewItem childNode = new TreeViewItem
								{
									Path = childFolder.FullName,
									Label = childName,
									ParentItem = folderNode,
									IsArrowHidden = (!childFolder.FullName.Contains("项目目录") && childFolderCount > 0),
									ImageUri = (childFolder.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
								};
								folderNode.ChildItems.Add(childNode);
							}
						}
						else
						{
							int entryCount = childFolderCount + listedFileCount;
							// A folder that is empty by these counts, inside a listed directory
							// whose path contains the marker, is shown as a project folder with an
							// arrow.
							if (directory.Contains("项目目录") && entryCount <= 0)
							{
								folderNode.IsArrowHidden = false;
								folderNode.ImageUri = "/DrawAuto;component/assets/images/TreeView/projectdir.ico";
							}
							string[] childFolderPaths = Directory.GetDirectories(directoryInfo.FullName);
							// edbFileName ends as the name of the last .edb file found directly in
							// directory, in enumeration order, or stays empty.
							string edbFileName = "";
							string[] directoryFiles = Directory.GetFiles(directory);
							for (int k = 0; k < directoryFiles.Length; k++)
							{
								FileInfo fileInfo = new FileInfo(directoryFiles[k]);
								if (fileInfo.Extension == ".edb")
								{
									edbFileName = System.IO.Path.GetFileName(fileInfo.FullName);
								}
							}
							for (int l = 0; l < childFolderPaths.Length; l++)
							{
								if (childFolderPaths[l].StartsWith("."))
								{
									continue;
								}
								DirectoryInfo childFolder = new DirectoryInfo(childFolderPaths[l]);
								if (childFolder.Attributes.HasFlag(FileAttributes.System) || childFolder.Attributes.HasFlag(FileAttributes.Hidden))
								{
									continue;
								}
								string folderPathLastPart = folderNode.Path.Split(System.IO.Path.DirectorySeparatorChar).Last();
								string childName = childFolder.Name;
								TreeViewItem childNode = new TreeViewItem
								{
									Label = (folderPathLastPart.Equals(childName) ? (childName + " " + edbFileName) : ((!folderPathLastPart.Equals(edbFileName)) ? childName : (childName + " " + edbFileName))),
									Path = childFolder.FullName,
									ParentItem = folderNode,
									ChildItems = new BindableCollection<TreeViewItem>(),
									IsArrowHidden = (!childFolder.FullName.Contains("项目目录") && childFolderCount > 0),
									ImageUri = (childFolder.FullName.Contains("项目目录") ? "/DrawAuto;component/assets/images/TreeView/projectdir.ico" : "/DrawAuto;component/assets/images/TreeView/dir.ico")
								};
								// Only subfolders whose path contains the marker and that hold no
								// .edb file are added; any other subfolder's node is discarded.
								if (childFolder.FullName.Contains("项目目录"))
								{
									string path = System.IO.Path.Combine(directory, childFolderPaths[l]);
									if (Directory.Exists(path))
									{
										string[] childFiles = Directory.GetFiles(path);
										if (childFiles.Any((string file) => file.EndsWith(".edb")))
										{
											continue;
										}
									}
									folderNode.ChildItems.Add(childNode);
								}
							}
						}
						node.ChildItems.Add(folderNode);
					}
					else
					{
						// System or hidden folders are still listed, with no icon and a visible
						// arrow, since IsArrowHidden defaults to false.
						TreeViewItem hiddenFolderNode = new TreeViewItem
						{
							Path = directoryInfo.FullName,
							Label = directoryInfo.Name,
							ParentItem = node
						};
						node.ChildItems.Add(hiddenFolderNode);
					}
				}
				string[] files = Directory.GetFiles(directory);
				foreach (string filePath in files)
				{
					FileInfo fileInfo = new FileInfo(filePath);
					TreeViewItem fileNode = new TreeViewItem
					{
						Label = System.IO.Path.GetFileName(fileInfo.FullName),
						Path = fileInfo.FullName,
						Type = "",
						ImageUri = GetFileIconPath(fileInfo.Extension),
						ParentItem = node,
						IsRightDown = false
					};
					// The match is case-sensitive, so ".XLSX" falls to default. Only these four
					// types are added to node; the rest are built but never added.
					switch (fileInfo.Extension.TrimStart('.'))
					{
					case "edb":
						fileNode.Type = "edb";
						node.ChildItems.Add(fileNode);
						break;
					case "edz":
						fileNode.Type = "edz";
						node.ChildItems.Add(fileNode);
						break;
					case "pptx":
						fileNode.Type = "pptx";
						node.ChildItems.Add(fileNode);
						break;
					case "xlsx":
						fileNode.Type = "xlsx";
						node.ChildItems.Add(fileNode);
						break;
					case "ico":
						fileNode.IsArrowHidden = false;
						break;
					case "pdf":
						fileNode.IsArrowHidden = false;
						break;
					default:
						fileNode.IsArrowHidden = false;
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
