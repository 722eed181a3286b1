/*
 * Keeps the editor's scene state for voxel objects: it builds objects from proxies, indexes them
 * by Guid key in a list and a dictionary, tracks group membership, and decides which objects are
 * selected, registered or waiting for registration. Each frame, Update advances the command holder
 * and turns keyboard and mouse input into commands built around this context. Selecting takes
 * objects out of world registration and parents them under the transform tool. Clearing the
 * selection reverses that, registering each object or parking it in the unregistered list.
 * Switching to run mode queues destruction of objects that never got registered and hides the
 * editing tools, while serialization writes objects as XML elements and rebuilds them, rewriting
 * nodes from older file versions first.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using Version = System.Version;

using Guid = System.Guid;

public class EditContext : MonoBehaviour
{
		/// <summary>
		/// Filled in the Unity inspector; Awake strips null entries from it, and Start indexes the
		/// remaining prefabs by GameObject name into Prefabs.
		/// </summary>
		public List<GameObject> prefabsList = new List<GameObject>();
        /// <summary>
        /// Both CreateVoxelObject overloads look prefabs up here by VoxelObjectProxy.PrefabName, so
        /// a proxy's prefab name must equal the prefab GameObject's name or creation throws.
        /// </summary>
        public Dictionary<string,GameObject> Prefabs {get;} = new Dictionary<string, GameObject>();

		/// <summary>
		/// VoxelObjects and VoxelObjectsDic hold the same objects: creation adds to both and
		/// DestroyVoxelObject removes from both. The dictionary indexer used by the key lookups
		/// throws KeyNotFoundException for an absent key.
		/// </summary>
		public List<VoxelObject> VoxelObjects {get;} = new List<VoxelObject>();
        public Dictionary<Guid, VoxelObject> VoxelObjectsDic {get;} = new Dictionary<Guid, VoxelObject>();
		/// <summary>
		/// Maps a non-empty group key to its members; RemoveVOFromGroup dissolves a group once it
		/// is down to one member, clearing that member's key and dropping the entry.
		/// </summary>
		public Dictionary<Guid, List<VoxelObject>> VOGroupDic { get; } = new Dictionary<Guid, List<VoxelObject>>();
		public SelectionList SelectionList { get; } = new SelectionList();
		/// <summary>
		/// Objects left in the world without registration because RegistrationAllowed was false;
		/// selected objects are kept out of it, and CheckUnregistered registers entries and removes
		/// them once they qualify.
		/// </summary>
		public List<VoxelObject> UnregisteredList { get; } = new List<VoxelObject>();

		public CommandHolder CommandHolder { get; } = new CommandHolder();

		public VoxelObjectProxy[] CopyProxies { get; set; }
		public Guid[] CopyGroupKeys { get; set; }

        public VoxelWorld World{ get; private set;}

        private GameObject _transformTool;
        public Transform TransformTool{ get { return _transformTool.transform; }}
        public FineRotationTool FineRotationTool{ get; private set; }
        public SensorRangeTool SensorRangeTool { get; private set; }
        public FinePositionTool FinePositionTool { get; private set; }
        public GridTool GridTool { get; private set; }

        private GameObject _selectionTool;

        public FactoryIO.Scripting.CameraManager CameraManager {get; private set;}
        public FactoryIO.Scripting.CursorManager CursorManager {get; private set;}

        private FactoryIO.Scripting.App _app;

         public event SelectionEventHandler SelectionChanged;
         public event SelectionEventHandler SelectionCleared;
         public event RotationEventHandler RotationChanged;

        /// <summary>
        /// Compacts prefabsList in place by copying it to an array, clearing it and re-adding only
        /// non-null entries, so Start never reads the name of a null prefab.
        /// </summary>
        void Awake()                        
        {
                var prefabs = prefabsList.ToArray();
                prefabsList.Clear();
                for (int i=0; i<prefabs.Length; i++)
                {        
                    if (prefabs[i] != null)
                    {  
						prefabsList.Add(prefabs[i]);
			        }
                }
                // GameObject.Find with a leading slash matches root-level objects only; if one is
                // missing, the chained GetComponent call throws NullReferenceException.
                World = GameObject.Find("/VoxelWorld").GetComponent<VoxelWorld>();

                CameraManager = GetComponent<FactoryIO.Scripting.CameraManager>();
                CursorManager = GetComponent<FactoryIO.Scripting.CursorManager>();
                _app = GetComponent<FactoryIO.Scripting.App>();

		        _transformTool = GameObject.Find("/Tools/TransformTool");
                _selectionTool = GameObject.Find("/Tools/SelectionTool");

                FineRotationTool = GameObject.Find("/Tools/FineRotationTool").GetComponent<FineRotationTool>();
                FinePositionTool = GameObject.Find("/Tools/FinePositionTool").GetComponent<FinePositionTool>();
                SensorRangeTool = GameObject.Find("/Tools/SensorRangeTool").GetComponent<SensorRangeTool>();
                GridTool = GameObject.Find("/Tools/GridTool").GetComponent<GridTool>();
                GridTool.Hide();
        }

        void Start()
        {
                foreach (var prefab in prefabsList)
                {
                       // With duplicate prefab names, the first entry in prefabsList wins and
                       // later ones are ignored.
                       if(!Prefabs.ContainsKey(prefab.name))
			        Prefabs.Add(prefab.name, prefab);
                }
        }

		/// <summary>
		/// Reused buffer for the batch CreateVoxelObject; it is cleared at the start of every call
		/// and only handed out through ToArray.
		/// </summary>
		private readonly List<VoxelObject> voList = new List<VoxelObject>();

        /// <summary>
        /// The early returns let at most one keyboard or mouse command through per frame, except
        /// that the group branch falls through to select all and paste. Rotation keys are checked
        /// only when no earlier branch returned.
        /// </summary>
        void Update()
        {
                // Runs before the camera-lock check, so queued commands keep being processed even
                // while input is locked.
                CommandHolder.Update();
                // While the camera is locked, no input is turned into commands.
                if(CameraManager.LockCamera)
                {
                    return;
                }

                #region Keyboard Commands
                // Either the duplicate binding or Left Alt, combined with a left-button press in
                // the same frame, queues a duplicate of the selection.
                if ((cInput.GetKeyHT("duplicate")   || Input.GetKey(KeyCode.LeftAlt)) && cInput.GetMouseButtonDownHT(0)) //Alt + LeftClick
                {
                        CommandHolder.AddCommand(new DuplicateCommand(this,true));
                        return;
                }

                if (cInput.GetKeyDown("delete")) //Delete
                {
                        CommandHolder.AddCommand(new DestroySelectionCommand(this));
			return;
                }

                // ModifierDown counts either Control key, and in the editor Left Shift as well.
                if (ModifierDown())
                {
                        if (cInput.GetKeyDown("copy"))
		        {
			        CommandHolder.AddCommand(new CopyCommand(this));
                                return;
                        }

                        // Undo, redo, grouping, select all and paste are only handled while
                        // CommandHolder reports Empty.
                        if(CommandHolder.Empty) 
                        {
                        if (cInput.GetKeyDown("undo"))
		        {
					        CommandHolder.Undo();
					        return;
				        }

		                if (cInput.GetKeyDown("redo"))
				        {
					        CommandHolder.Redo();
					        return;
				        }

		                if (cInput.GetKeyDown("group"))
					    {
                            // A single ungrouped object cannot form a group, so the key press is
                            // ignored.
                            if(!CanSelectionGroup())
                                return;

						    // Toggles the grouping: a selection that already shares one non-empty
						    // group key is ungrouped, and anything else is grouped. For example,
						    // two objects from the same group produce an UngroupCommand, while one
						    // grouped and one ungrouped object produce a GroupCommand.
						    CommandHolder.AddCommand(!IsSelectionSameGroup()
                                ? (Command)new GroupCommand(this)
							    : new UngroupCommand(this));
					    }
                        if (cInput.GetKeyDown("select_all"))
		        {
			        CommandHolder.AddCommand(new SelectAllCommand(this));
                                return;
                        }

		        if (cInput.GetKeyDown("paste"))
		        {
			        CommandHolder.AddCommand(new PasteCommand(this));
			        return;
		        }
			}
                }

                // The three checks run in order and each later match overwrites rot, so pressing
                // pitch and yaw in the same frame rotates around Y only. A key whose rotation the
                // selection disallows leaves the earlier choice in place.
                var rot = Rotation.None;

		if (cInput.GetKeyDown("pitch") && CanSelectionRotate(Rotation.CounterClockWiseX))
			rot = Rotation.CounterClockWiseX;
		if (cInput.GetKeyDown("roll") && CanSelectionRotate(Rotation.CounterClockWiseZ))
			rot = Rotation.CounterClockWiseZ;
		if (cInput.GetKeyDown("yaw") && CanSelectionRotate(Rotation.CounterClockWiseY))
			rot = Rotation.CounterClockWiseY;

		if(rot != Rotation.None)
			CommandHolder.AddCommand(new RotateCommand(this, rot));
                #endregion
        }

        /// <summary>
        /// Clearing the selection first reparents and re-registers the selected objects, so every
        /// object is back in the world lists before all of them are destroyed; the command history
        /// is cleared last.
        /// </summary>
        public void New()
        {
                ClearSelection();
                DestroyVoxelObject(GetAllVoxelObjectsProxies());
                CommandHolder.Clear();
        }

        /// <summary>
        /// Instantiates the named prefab at the voxel center of the proxy position and copies the
        /// key, transform and fine offsets onto its VoxelObject. It then loads component state if
        /// the proxy carries any, registers the object when allowed and adds it to both lookup
        /// collections. An object whose registration is not allowed is not put in UnregisteredList
        /// here.
        /// </summary>
        public VoxelObject CreateVoxelObject(VoxelObjectProxy proxy)
	{
            GameObject prefab;
            // Throws before anything is instantiated when the prefab name is unknown.
            if(!Prefabs.TryGetValue(proxy.PrefabName,out prefab))
                   throw new Exception("Unknown prefab");

            /* Create new Object */
            var go = Instantiate(prefab, Voxel.GetVoxelCenter(proxy.Position), proxy.Rotation);
            var vo = go.GetComponent<VoxelObject>();        
            vo.Key = proxy.Key;
            vo.PrefabName = proxy.PrefabName;
            vo.RootGameObject = go;  
            vo.SetTransform(proxy.Position, proxy.Forward, proxy.Up, proxy.Right, proxy.Rotation);
            vo.FineRotation = proxy.FineRotation;
            vo.FinePosition = proxy.FinePosition;

            if(proxy.ComponentProxy != null)
            {
                proxy.ComponentProxy.LoadProxy(vo.ComponentIO);
            }

	        if(vo.RegistrationAllowed)
		        vo.Register();

	        // The containment checks keep an object from being added twice; with a repeated key,
	        // the dictionary keeps the first object while the list still gains the new one.
	        if (!VoxelObjectsDic.ContainsKey(vo.Key))
		        VoxelObjectsDic.Add(vo.Key, vo);
	        if (!VoxelObjects.Contains(vo))
		        VoxelObjects.Add(vo);
            
            return vo;
	}

		/// <summary>
		/// Follows the same steps as the single-proxy overload for each proxy, with the waiting
		/// cursor shown for the whole batch. On an unknown prefab, the cursor is released and the
		/// exception thrown, while objects already created for earlier proxies stay in the scene
		/// and in the lookup collections.
		/// </summary>
		public VoxelObject[] CreateVoxelObject(VoxelObjectProxy[] proxies)
        {
			voList.Clear();
			CursorManager.SetCursor(FactoryIO.Scripting.CursorManager.Cursors.Waiting, true);

	        for (int i=0; i<proxies.Length; ++i)
	        {
		        GameObject prefab;
		        if (!Prefabs.TryGetValue(proxies[i].PrefabName, out prefab))
				{
					CursorManager.ReleaseCursor();
					throw new Exception("Unknown prefab");
				}

		        /* Create new Object */
		        var go = Instantiate(prefab, Voxel.GetVoxelCenter(proxies[i].Position), proxies[i].Rotation);
		        var vo = go.GetComponent<VoxelObject>();
		        vo.Key = proxies[i].Key;
		        vo.PrefabName = proxies[i].PrefabName;
		        vo.RootGameObject = go;
		        vo.SetTransform(proxies[i].Position, proxies[i].Forward, proxies[i].Up, proxies[i].Right, proxies[i].Rotation);
                vo.FineRotation = proxies[i].FineRotation;
                vo.FinePosition = proxies[i].FinePosition;

                if(proxies[i].ComponentProxy != null)
                {
                    proxies[i].ComponentProxy.LoadProxy(vo.ComponentIO);
                }

				if (vo.RegistrationAllowed)
					vo.Register();

				if (!VoxelObjectsDic.ContainsKey(vo.Key))
					VoxelObjectsDic.Add(vo.Key, vo);
				if (!VoxelObjects.Contains(vo))
					VoxelObjects.Add(vo);
				voList.Add(vo);
	        }
			CursorManager.ReleaseCursor();
			// ToArray copies the shared buffer, so the returned array stays intact after the next
			// batch clears voList.
			return voList.ToArray();
        }

        public void DestroyVoxelObject(VoxelObjectProxy  proxy)
        {
                DestroyVoxelObject(new[] {proxy});
        }

        /// <summary>
        /// Tears each object down: it drops the object from every tracking collection, unregisters
        /// it, removes it from its group, resets its component memories and destroys its root
        /// GameObject. The key must be present in VoxelObjectsDic, or the first lookup throws and
        /// stops the loop with earlier objects already torn down.
        /// </summary>
        public void DestroyVoxelObject(VoxelObjectProxy[] proxies)
        {
		        foreach (var proxy in proxies)
		        {
                        var vo = VoxelObjectsDic[proxy.Key];

				        if (VoxelObjectsDic.ContainsKey(vo.Key))
					        VoxelObjectsDic.Remove(vo.Key);
				        if (VoxelObjects.Contains(vo))
					        VoxelObjects.Remove(vo);
				        if (SelectionList.Contains(vo))
					        SelectionList.Remove(vo);
				        if (UnregisteredList.Contains(vo))
					        UnregisteredList.Remove(vo);

				        if (vo.IsRegistered)
					        vo.Unregister();

				        // Leaving the group can dissolve it: if only one other member remains,
				        // that member's key is reset to Guid.Empty.
				        RemoveVOFromGroup(vo);
				        VoxelObjects.Remove(vo);

                        if(vo.ComponentIO != null)
					        vo.ComponentIO.ResetMemories();

                        // Unity defers the actual destruction to the end of the current frame.
                        Destroy(vo.RootGameObject);
		        }
        }

        /// <summary>
        /// Both commands run through Execute at once instead of being queued in CommandHolder. The
        /// unregistered objects are copied to an array after the selection command has run, and
        /// then the list itself is emptied.
        /// </summary>
        public void DestroyUnregistered()
        {
                new ClearSelectionCommand(this).Execute();
		        new DestroyCommand(this, UnregisteredList.ToArray()).Execute();
		        UnregisteredList.Clear();
        }

        public void Select(VoxelObjectProxy proxy)
		{
			Select(new[] {proxy});
		}

        /// <summary>
        /// Places the transform tool at the selection center.
        /// </summary>
        public void Select(VoxelObjectProxy[] proxies)
        {
            Select(proxies, Vector3.zero, true);
        }

        /// <summary>
        /// Replaces the current selection: it clears the old one, moves the objects out of world
        /// registration into SelectionList, positions the transform tool and parents every selected
        /// object to it, so moving the tool moves them together. When positionAtSelectionCenter is
        /// true, pos is ignored.
        /// </summary>
        public void Select(VoxelObjectProxy[] proxies, Vector3 pos, bool positionAtSelectionCenter = false)
	    {
		    ClearSelection();

			TransferVoxelsFromWorldToSelection(GetVoxelObjectFromProxy(proxies));

			TransformTool.position = positionAtSelectionCenter ? Voxel.GetVoxelCenter(SelectionList.Center) : pos ;
			TransformTool.rotation = Quaternion.identity;

			// These tools only appear for a single-object selection, and more than one can show at
			// once when that object allows several kinds of adjustment.
			if (SelectionList.Count == 1 && CanSelectionFineRotate())
				ShowFineRotationTool(SelectionList[0]);
            if (SelectionList.Count == 1 && CanSelectionFinePosition())
				ShowFinePositionTool(SelectionList[0]);
            if (SelectionList.Count == 1 && CanSelectionChangeSensorRange())
                ShowSensorRangeTool(SelectionList[0]);

            foreach (var vo in SelectionList)
				vo.transform.parent = TransformTool;

			FireOnSelectionChanged();
	    }

        /// <summary>
        /// Fires SelectionCleared while SelectionList still holds the old objects. It then
        /// unparents everything from the transform tool, deactivates the helper tools, returns the
        /// objects to the world and fires SelectionChanged with an empty list.
        /// </summary>
        public void ClearSelection()
        {
            SelectionCleared?.Invoke(this);

		    // DetachChildren also unparents the fine rotation tool, which ShowFineRotationTool
		    // parents to the transform tool.
		    TransformTool.DetachChildren();
		    FineRotationTool.Active = false;
			SensorRangeTool.Active = false;
			SensorRangeTool.Sensor = null;
	        FinePositionTool.Active = false;
	        FinePositionTool.Adjuster = null;

			// Must run before Clear, because it iterates SelectionList itself.
			TransferVoxelsFromSelectionToWorld(SelectionList);
		    SelectionList.Clear();

		    FireOnSelectionChanged();
	    }

		public void FireOnSelectionChanged()
		{
			SelectionChanged?.Invoke(this);
		}

        /// <summary>
        /// While selected, an object is neither registered nor listed in UnregisteredList;
        /// TransferVoxelsFromSelectionToWorld decides its state again on deselection.
        /// </summary>
        private void TransferVoxelsFromWorldToSelection(IList<VoxelObject> voxelObjects)
	    {
		    foreach (var vo in voxelObjects)
		    {
			    if (!SelectionList.Contains(vo))
				    SelectionList.Add(vo);
			    if (vo.IsRegistered)
				    vo.Unregister();
			    if (UnregisteredList.Contains(vo))
				    UnregisteredList.Remove(vo);
		    }
	    }

		/// <summary>
		/// Uses the object's current RegistrationAllowed value without calling
		/// UpdateRegistrationAllowed, unlike CheckRegistrationAllowed and CheckUnregistered.
		/// </summary>
		private void TransferVoxelsFromSelectionToWorld(IList<VoxelObject> voxelObjects)
		{
			foreach (var vo in voxelObjects)
			{
                if(vo.RegistrationAllowed)
				        vo.Register();
				else if (!UnregisteredList.Contains(vo))
					UnregisteredList.Add(vo);
            }
		}

		/// <summary>
		/// Places the fine rotation tool under the transform tool along the object's up axis, or
		/// along its negative forward axis for a vision sensor, offset by the object's size along
		/// that axis. For example, a Volume.y of 4 makes depth -4, so vOff is -2 - 0.48 = -2.48,
		/// scaled by 0.125 to -0.31. A Volume.y of 3 gives a remainder of -1, so vOff is -1.5 +
		/// 0.02 = -1.48, scaled to -0.185.
		/// </summary>
		void ShowFineRotationTool(VoxelObject vo)
		{
            // Relies on Unity's implicit conversion of a component reference to bool, which is
            // false when the object has no VisionSensor.
            bool isSensor = vo.transform.GetComponent<VisionSensor>();
            Vector3 v = isSensor ? -vo.Forward : vo.Up;
            float depth = isSensor ? -vo.Volume.z : -vo.Volume.y;
            var vOff = (depth * 0.5f) + ((depth % 2) == 0 ? -0.48f : 0.02f);
            FineRotationTool.Active = true;
            FineRotationTool.transform.parent = TransformTool;
            FineRotationTool.transform.localPosition = v * vOff * 0.125f;
            // LookRotation points the tool's forward along the object's right axis, with the
            // tool's up along the chosen axis v.
            FineRotationTool.transform.rotation = Quaternion.LookRotation(vo.Right, v);
        }

        void ShowSensorRangeTool(VoxelObject vo)
        {
            SensorRangeTool.Active = true;
            SensorRangeTool.Sensor = vo.GetComponent<ISensorWithRange>();
        }

        void ShowFinePositionTool(VoxelObject vo)
        {
            FinePositionTool.Active = true;
            FinePositionTool.Adjuster = vo.PositionAdjuster;
        }

		public VoxelObject GetVoxelObjectFromKey(Guid key)
		{
			return VoxelObjectsDic[key];
		}

		/// <summary>
		/// Resolves proxies to live objects by key, keeping their order; any key missing from
		/// VoxelObjectsDic throws KeyNotFoundException.
		/// </summary>
		public VoxelObject[] GetVoxelObjectFromProxy(VoxelObjectProxy[] proxies)
		{
			var voxelObjects = new VoxelObject[proxies.Length];
            for (int i=0; i<voxelObjects.Length; ++i)
			{
					voxelObjects[i] = VoxelObjectsDic[proxies[i].Key];
			}
			return voxelObjects;
		}

		/// <summary>
		/// Walks backward so that RemoveAt does not shift entries still to be visited. Each entry's
		/// permission is recomputed before it is tested.
		/// </summary>
		public void CheckUnregistered()
        {
                for (int i=UnregisteredList.Count-1; i >= 0; --i)
                {
                        UnregisteredList[i].UpdateRegistrationAllowed();
					    if(UnregisteredList[i].RegistrationAllowed)
					    {
						    UnregisteredList[i].Register();
						    UnregisteredList.RemoveAt(i);
					    }
				}
        }

        /// <summary>
        /// Recomputes permission for each object, then either registers it or parks it in
        /// UnregisteredList, skipping an object already listed there.
        /// </summary>
        public void CheckRegistrationAllowed(VoxelObjectProxy[] proxies)
	    {
            foreach (var vo in GetVoxelObjectFromProxy(proxies))
		    {
                    vo.UpdateRegistrationAllowed();
					if(vo.RegistrationAllowed)
						vo.Register();
				    else if (!UnregisteredList.Contains(vo))
					    UnregisteredList.Add(vo);
            }
	    }

		public VoxelObjectProxy[] GetSelectionListProxies()
		{
			var result = new VoxelObjectProxy[SelectionList.Count];
			for (int i=0; i<SelectionList.Count; ++i)
			{
				result[i] = new VoxelObjectProxy(SelectionList[i]);
			}
			return result;
		}

		/// <summary>
		/// Uses the same order as GetSelectionListProxies, so the two arrays line up by index,
		/// which is the parallel form ChangeVOGroup(VoxelObject[], Guid[]) takes.
		/// </summary>
		public Guid[] GetSelectionListGroups()
		{
			var result = new Guid[SelectionList.Count];
			for (int i=0; i<SelectionList.Count; ++i)
			{
				result[i] = SelectionList[i].GroupKey;
			}
			return result;
		}

		/// <summary>
		/// Builds a snapshot of new proxies, so New can destroy objects while iterating the result
		/// without modifying VoxelObjects during its own enumeration.
		/// </summary>
		public VoxelObjectProxy[] GetAllVoxelObjectsProxies()
		{
			var result = new VoxelObjectProxy[VoxelObjects.Count];
			for (int i=0; i<result.Length; ++i)
			{
				result[i] = new VoxelObjectProxy(VoxelObjects[i]);
			}
			return result;
		}

        public void RotationChangedHandler(Rotation rotation)
        {
                RotationChanged?.Invoke(this, rotation);
        }
		/// <summary>
		/// An empty selection cannot rotate; otherwise every selected object must allow the
		/// rotation, and the first refusal ends the check. The fine rotation and fine position
		/// checks below follow the same rule.
		/// </summary>
		public bool CanSelectionRotate(Rotation rotation)
		{
			if (SelectionList.Count == 0)
				return false;

			for (int i=0; i<SelectionList.Count; ++i)
			{
                VoxelObject vo = SelectionList[i];
                if (!vo.AllowsRotation(rotation))
					return false;
			}
			return true;
		}

		public bool CanSelectionFineRotate()
		{
			if (SelectionList.Count == 0)
				return false;

			for (int i=0; i<SelectionList.Count; ++i)
			{
				VoxelObject vo = SelectionList[i];
				if (!vo.AllowsFineRotation)
					return false;
			}
			return true;
		}

        public bool CanSelectionFinePosition()
		{
			if (SelectionList.Count == 0)
				return false;

			for (int i=0; i<SelectionList.Count; ++i)
			{
				VoxelObject vo = SelectionList[i];
				if (!vo.AllowsFinePosition)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Every selected object's ComponentIO must implement ISensorWithRange and report the range
		/// as editable; one object without such a sensor makes the whole selection fail.
		/// </summary>
		public bool CanSelectionChangeSensorRange()
		{
			if (SelectionList.Count == 0)
				return false;

			for (int i=0; i<SelectionList.Count; ++i)
			{
				var vo = SelectionList[i];
				var sensor = vo.ComponentIO as ISensorWithRange;
                if (sensor == null || !sensor.IsRangeEditable) return false;
			}

            return true;
        }

        public ComponentIO[] GetSelectionListComponentsIOs()
        {
            ComponentIO[] rtn = new ComponentIO[SelectionList.Count];
            for(int i = 0; i < SelectionList.Count; i++)
            {
                rtn[i] = SelectionList[i].ComponentIO;
            }

            return rtn;
        }

        public bool CanSelectionChangeOperatingModes()
        {
	        if (SelectionList.Count < 1)
		        return false;

	        // Every object must have at least two operating modes, and their types must match the
	        // first object's mode by mode. An object with fewer modes than the first fails the test.
	        var fstOpModes = SelectionList[0].ComponentIO.OperatingModes;
	        if (fstOpModes.Length < 2)
		        return false;

	        for (int i=1; i<SelectionList.Count; ++i)
	        {
		        var otherOpModes = SelectionList[i].ComponentIO.OperatingModes;
		        // Extra modes beyond the first object's count are accepted, since only the first
		        // object's modes are compared.
		        if (otherOpModes.Length < fstOpModes.Length)
			        return false;

		        for (int j=0; j<fstOpModes.Length; ++j)
		        {
			        if (fstOpModes[j].GetType() != otherOpModes[j].GetType())
				        return false;
		        }
            }

	        return true;
        }

        /// <summary>
        /// Compares each object's current operating mode with the first object's; an empty
        /// selection returns false.
        /// </summary>
        public bool SelectionHasSameCurrentOperatingModes()
        {
	        if (SelectionList.Count < 1)
		        return false;

	        var op = SelectionList[0].ComponentIO.CurrentOperatingMode;
	        for (int i=1; i<SelectionList.Count; ++i)
	        {
		        if (SelectionList[i].ComponentIO.CurrentOperatingMode != op)
			        return false;
	        }

	        return true;
        }

        /// <summary>
        /// Only a single-object selection qualifies.
        /// </summary>
        public bool IsSelectionAnEmitterOrRemover()
        {
	        if (SelectionList.Count != 1)
		        return false;

	        var emitter = (SelectionList[0].ComponentIO is Emitter);
	        var remover = (SelectionList[0].ComponentIO is Remover);

	        return (emitter || remover);
        }

        public bool IsSelectionAnEmitter()
        {
	        if (SelectionList.Count != 1)
		        return false;

	        return (SelectionList[0].ComponentIO is Emitter);
        }

		/// <summary>
		/// Objects without a color choice or color list are skipped. The result is true when at
		/// least one object offers colors and all that do share the same list instance, because !=
		/// compares references. For example, two objects holding one list plus one with none gives
		/// true, while two objects with equal but separate lists gives false.
		/// </summary>
		public bool DoesSelectionAllowColorChoice()
		{
			IReadOnlyList<ColorDefinition> colorMask = null;

			foreach (var vo in SelectionList)
			{
				if (vo.ComponentIO.ColorChoice != null && vo.ComponentIO.ColorChoice.Colors != null)
				{
					if (colorMask == null)
						colorMask = vo.ComponentIO.ColorChoice.Colors;
					else if (colorMask != vo.ComponentIO.ColorChoice.Colors)
						return false;
				}
			}
			return colorMask != null;
		}

		/// <summary>
		/// Unlike DoesSelectionAllowColorChoice, this includes components whose ColorChoice has a
		/// null Colors list.
		/// </summary>
		public IReadOnlyList<ComponentIO> GetSelectedComponentsWithColorChoice()
		{
			if (SelectionList.Count == 0)
				return Array.Empty<ComponentIO>();
			var componentsIOs = new List<ComponentIO>();
			foreach (var vo in SelectionList)
            {
				if (vo.ComponentIO.ColorChoice != null)
					componentsIOs.Add(vo.ComponentIO);
            }
			return componentsIOs;
		}

        /// <summary>
        /// Applies only to a single selected object, and reads the encoder of its current operating
        /// mode.
        /// </summary>
        public bool DoesSelectionAllowEncoder()
	    {
			if (SelectionList.Count != 1)
				return false;

            var componentIO = SelectionList[0].ComponentIO;

            // Guards the array index against a current mode past the end of the mode list.
            if (componentIO.CurrentOperatingMode >= componentIO.OperatingModes.Length)
                return false;

			var encoder = componentIO.OperatingModes[componentIO.CurrentOperatingMode].Encoder;

            // A missing encoder, or one flagged to hide its context menu, yields false.
            return (encoder && !encoder.hideContextMenu);
	    }

        #region GroupLogic

        /// <summary>
        /// Guid.Empty marks an ungrouped object, so a selection whose first object is ungrouped
        /// never counts as one group, and an empty selection returns false.
        /// </summary>
        public bool IsSelectionSameGroup()
        {
            if (SelectionList.Count < 1)
            {
                return false;
            }

            var cond = SelectionList[0].GroupKey;
		    if (cond == Guid.Empty)
			    return false;
            for (int i=1; i<SelectionList.Count; ++i)
            {
	            if (cond != SelectionList[i].GroupKey)
		            return false;
            }
			return true;
		}

        /// <summary>
        /// Only a lone ungrouped object is refused; an empty selection or any multi-object
        /// selection passes.
        /// </summary>
        public bool CanSelectionGroup()
		{
			if (SelectionList.Count == 1 && SelectionList[0].GroupKey == Guid.Empty)
				return false;
			return true;
		}

		/// <summary>
		/// True when every member listed under groupKey is found in voList. The VOGroupDic indexer
		/// throws KeyNotFoundException for a non-empty key with no entry, such as the key of a
		/// dissolved group.
		/// </summary>
		public bool VoxelListHasWholeGroup(List<VoxelObject> voList, Guid groupKey)
		{
            if(groupKey == Guid.Empty)
			    return false;
            for (int i=0; i<VOGroupDic[groupKey].Count; ++i)
			{
				if (!voList.Contains(VOGroupDic[groupKey][i]))
					return false;
			}
			return true;
		}

        /// <summary>
        /// Clears the selection and the command history after setting the lock flag on every
        /// object.
        /// </summary>
        public void LockCurrentComponents(bool lockVal)
		{
			foreach (var vo in VoxelObjects)
			{
				vo.IsLocked = lockVal;
			}
			ClearSelection();
			CommandHolder.Clear();
		}
        #endregion

        #region Simu Mode

        /// <summary>
        /// Returns every object to edit mode, reactivates the transform and selection tools, and
        /// resets the selection action's state.
        /// </summary>
        public void SwitchToEdit()
        {
                foreach (var vo in VoxelObjects)
                {
                    vo.SwitchToEdit();
                }

                _transformTool.SetActive(true);
                _selectionTool.SetActive(true);

                var selectAction = _selectionTool.GetComponent<SelectionAction>();
                selectAction.SetWaitForActionState();
        }

        /// <summary>
        /// Queues clearing the selection and destroying the unregistered objects, then switches
        /// every object to run mode and hides the editing tools.
        /// </summary>
        public void SwitchToRun()
        {
                CommandHolder.AddCommand(new ClearSelectionCommand(this));
                // ToArray runs now, when the command is constructed, so the DestroyCommand holds
                // the objects listed at this moment even though the list is emptied right after.
                CommandHolder.AddCommand(new DestroyCommand(this, UnregisteredList.ToArray()));

                UnregisteredList.Clear();

                foreach (var vo in VoxelObjects)
                {
                    vo.SwitchToRun();
                }

                _transformTool.SetActive(false);
                _selectionTool.SetActive(false);
        }
        #endregion

        #region Group
        /// <summary>
        /// Moves one object to a group: it first leaves its current group, then takes the new key
        /// and joins that group's list, which is created on first use. Guid.Empty leaves it
        /// ungrouped. Reassigning an object to the group it is already in also goes through the
        /// removal: with two members, the group dissolves and the object ends up alone in a fresh
        /// list under the same key.
        /// </summary>
        public void ChangeVOGroup(VoxelObject voxelObject, Guid groupGuid)
		{
			RemoveVOFromGroup(voxelObject);
			voxelObject.GroupKey = groupGuid;

			if (groupGuid == Guid.Empty)
				return;

			List<VoxelObject> list;
			if (!VOGroupDic.TryGetValue(groupGuid, out list))
				VOGroupDic.Add(groupGuid, list = new List<VoxelObject>());

			list.Add(voxelObject);
		}

		/// <summary>
		/// Fills a parallel array with the single key and defers to the array overload.
		/// </summary>
		public void ChangeVOGroup(VoxelObject[] voxelObjects, Guid groupGuid)
		{
			var groupGuids = new Guid[voxelObjects.Length];
			for (int i=0; i<groupGuids.Length; ++i)
			{
				groupGuids[i] = groupGuid;
			}
			ChangeVOGroup(voxelObjects, groupGuids);
		}

		/// <summary>
		/// Pairs voxelObjects[i] with groupGuid[i], so groupGuid must be at least as long as
		/// voxelObjects or the indexing throws. Each object leaves its old group before joining the
		/// new one, so an object is never listed in two groups.
		/// </summary>
		public void ChangeVOGroup(VoxelObject[] voxelObjects, Guid[] groupGuid)
		{
			for (int i=0; i<voxelObjects.Length; ++i)
			{
				RemoveVOFromGroup(voxelObjects[i]);
				voxelObjects[i].GroupKey = groupGuid[i];
				if (groupGuid[i] != Guid.Empty)
				{
					List<VoxelObject> list;
					if (!VOGroupDic.TryGetValue(groupGuid[i], out list))
						VOGroupDic.Add(groupGuid[i], list = new List<VoxelObject>());

					list.Add(voxelObjects[i]);
				}
			}
		}

		/// <summary>
		/// Drops the object from its group's list without changing its own GroupKey; the
		/// ChangeVOGroup overloads assign the new key afterwards. Example: from {A, B, C}, removing
		/// A leaves {B, C}; removing B then leaves {C}, so C's key becomes Guid.Empty and the entry
		/// is deleted.
		/// </summary>
		public void RemoveVOFromGroup(VoxelObject voxelObject)
		{
			if (voxelObject.GroupKey == Guid.Empty)
				return;
			List<VoxelObject> list;
			if (!VOGroupDic.TryGetValue(voxelObject.GroupKey, out list))
				return;
			list.Remove(voxelObject);
			if (list.Count == 1)
			{
				list[0].GroupKey = Guid.Empty;
				list.Clear();
				// voxelObject.GroupKey still holds the old key here, which is why it can serve as
				// the dictionary key to remove.
				VOGroupDic.Remove(voxelObject.GroupKey);
			}
		}

		public bool ModifierDown()
		{
			var windows = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
			// In the Unity editor, Left Shift also counts as the modifier.
			var editor = (Application.isEditor && Input.GetKey(KeyCode.LeftShift));
			return windows || editor;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Writes one Object element per voxel object, holding its lock flag, group key, proxy and
        /// component state. A failure on one object is logged, and the loop moves on to the next.
        /// </summary>
        public void Serialize(XmlWriter xw)
		{
			if(VoxelObjects == null) return;

            foreach (var proxy in GetAllVoxelObjectsProxies())
            {
				try
				{
                var vo = GetVoxelObjectFromKey(proxy.Key);
                    xw.WriteStartElement("Object");
						// bool.ToString writes True or False, which bool.Parse reads back in
						// Deserialize; the Guid is written in its default format, which the Guid
						// constructor parses.
						xw.WriteAttributeString("Locked", vo.IsLocked.ToString());
						xw.WriteAttributeString("GroupKey", vo.GroupKey.ToString());
						XmlUtils.WriteVoxelObjectProxy(xw, "Proxy", proxy);

						if (vo.ComponentIO != null)
							vo.ComponentIO.Serialize(xw);
					xw.WriteEndElement();
                }catch(Exception e)
                {
                    VoxelObject vo = GetVoxelObjectFromKey(proxy.Key);
                    Debug.Log(e.Message);
                    Debug.Log("Error found when serializing: " + vo.RootGameObject);
                }
            }
        }

        /// <summary>
        /// Rebuilds objects from each Object child of rootNode, first rewriting nodes saved by a
        /// version older than the running one. Each object loads in its own try, so a bad node is
        /// logged and skipped and makes the method return false, while the remaining nodes still
        /// load.
        /// </summary>
        public bool Deserialize(XmlNode rootNode, Version version)
        {
            // Parsed outside the per-object try, so an app version string that System.Version
            // cannot parse throws out of the whole method.
            Version runningVersion = new Version(_app.Version);
            bool loadedCorrectly = true;

            var VONodeList = rootNode.SelectNodes("Object");

            foreach (XmlNode voNode in VONodeList)
            {
                VoxelObjectProxy proxy = null;

                try
                {
                    // This is a function made to account for new changes
                    //  to switch-pushbutton-indicator and operating modes
                    if(runningVersion > version)
                    { 
                        ApplyFwdCompatTransformations(voNode, version);
                    }

                    proxy = XmlUtils.ReadVoxelObjectProxy(voNode.SelectSingleNode("Proxy"));
                    // The object is created and tracked from here on, so if a later step throws it
                    // stays in the scene even though the load reports failure.
                    var vo = CreateVoxelObject(proxy);
                    // A missing Locked attribute defaults to false, and a missing GroupKey to
                    // Guid.Empty, which leaves the object ungrouped.
                    vo.IsLocked = bool.Parse(((XmlAttribute)voNode.Attributes["Locked"])?.Value ?? "False");
					ChangeVOGroup(vo, new Guid(((XmlAttribute)voNode.Attributes["GroupKey"])?.Value ?? Guid.Empty.ToString()));
                    // Reads component state from the same node that the compatibility rewrite may
                    // have changed.
                    vo.ComponentIO.Deserialize(voNode, version);
                }
                catch (Exception e)
                {
                    Debug.Log(string.Format("Unable to load object {0}: {1}", proxy?.PrefabName, e));
                    loadedCorrectly = false;
                    continue;
                }
            }

            return loadedCorrectly;
        }

        /// <summary>
        /// Rewrites the XML node in place before the proxy is read. For old files, several prefab
        /// names are renamed and a Color attribute is set on the ComponentIO element. A recognized
        /// OperatingMode description then sets Color again, replacing any value from the prefab
        /// switch. A node missing the Proxy element, or missing ComponentIO when a color is set,
        /// throws here, and Deserialize counts that object as failed.
        /// </summary>
        private void ApplyFwdCompatTransformations(XmlNode voNode, Version version)
        {
            // switch-pushbutton-indicator was modified in 2.5.6
            if (version < new Version(2, 5, 6)) {
                var prefNameAttrib = ((XmlElement)voNode["Proxy"]).Attributes["PrefabName"];
                string newValue;
                // Prefab names not listed pass through unchanged.
                switch (prefNameAttrib.Value)
                {
                    case "GreenLightIndicator":
                        prefNameAttrib.Value = "LightIndicator";
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "2");
                        break;
                    case "RedLightIndicator":
                        prefNameAttrib.Value = "LightIndicator";
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "3");
                        break;
                    case "BlueLightIndicator":
                        prefNameAttrib.Value = "LightIndicator";
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "4");
                        break;
                    case "YellowLightIndicator":
                        prefNameAttrib.Value = "LightIndicator";
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "5");
                        break;
                    // Start and stop buttons keep their prefab name and only receive a color.
                    case "StartPushButton":
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "3");
                        break;
                    case "StopPushButton":
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "3");
                        break;
                    case "ResetPushButton":
                        prefNameAttrib.Value = "PushButtonNO";
                        ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", "6");
                        break;
                }

                // The null-conditional chain yields null when the node has no OperatingMode
                // element or no Description attribute, and a null value falls to the default case.
                var description = voNode["OperatingMode"]?.Attributes["Description"]?.Value;
                switch (description)
                {
                    case "$C_Color_Blue":
                        newValue = "0";
                        break;
                    case "$C_Color_Cyan":
                        newValue = "1";
                        break;
                    case "$C_Color_Gray":
                        newValue = "2";
                        break;
                    case "$C_Color_Green":
                        newValue = "3";
                        break;
                    case "$C_Color_Orange":
                        newValue = "4";
                        break;
                    case "$C_Color_Red":
                        newValue = "5";
                        break;
                    case "$C_Color_Steel":
                        newValue = "6";
                        break;
                    case "$C_Color_White":
                        newValue = "7";
                        break;
                    case "$C_Color_Yellow":
                        newValue = "8";
                        break;
                    default:
                        newValue = null;
                        break;
                }
                // Only a recognized description overrides the color.
                if (newValue != null)
                    ((XmlElement)voNode["ComponentIO"]).SetAttribute("Color", newValue);
            }
        }
        #endregion
}
