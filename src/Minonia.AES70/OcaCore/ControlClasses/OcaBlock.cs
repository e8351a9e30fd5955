using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// Represents the OcaBlock.
	/// </summary>
	[OcaControlClass()]
	public class OcaBlock : OcaWorker
	{
		/// <summary>
		/// The class identification of OcaBlock.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.3", 2);
		/// <summary>
		/// Level of OcaBlock in the class tree. Every method ID and property below is addressed as
		/// (level, index), so this must stay in step with ClassIdentification.
		/// </summary>
		private const ushort DefLevel = 3;

		/// <summary>
		/// Initializes a new instance of the <see cref="OcaBlock"/> class.
		/// </summary>
		public OcaBlock(IOcpGateway gateway) : this(gateway, 0)
		{
		}

		/// <summary>
		/// Each field caches one remote property. The public getters read the cached value, and the
		/// Get* methods refresh it from the device first.
		/// </summary>
		private OcaPropertySync<OcaONo> typeProp;
		private OcaPropertySync<OcaList<OcaObjectIdentification>> membersProp;
		private OcaPropertySync<OcaMap<OcaUInt16, OcaSignalPath>> signalPathsProp;
		private OcaPropertySync<OcaLibVolIdentifier> mostRecentParamSetIdentifierProp;
		private OcaPropertySync<OcaGlobalTypeIdentifier> globalTypeProp;
		private OcaPropertySync<OcaMap<OcaProtoONo, OcaONo>> oNoMapProp;

		// Methods
		private OcaMethodID constructMemberMethodID = new OcaMethodID(DefLevel, 2);
		/// <summary>
		/// Method indexes are not in call order: 10 (recursive signal paths) comes between 6 and 7.
		/// Check each index on its own when editing rather than assuming a sequence.
		/// </summary>
		private OcaMethodID constructMemberUsingFactoryMethodID = new OcaMethodID(DefLevel, 3);
		private OcaMethodID deleteMemberMethodID = new OcaMethodID(DefLevel, 4);
		private OcaMethodID getMembersRecursiveMethodID = new OcaMethodID(DefLevel, 6);
		private OcaMethodID getSignalPathsRecursiveMethodID = new OcaMethodID(DefLevel, 10);
		private OcaMethodID addSignalPathMethodID = new OcaMethodID(DefLevel, 7);
		private OcaMethodID deleteSignalPathMethodID = new OcaMethodID(DefLevel, 8);
		private OcaMethodID applyParamSetMethodID = new OcaMethodID(DefLevel, 12);
		private OcaMethodID getCurrentParamSetDataMethodID = new OcaMethodID(DefLevel, 13);
		private OcaMethodID storeCurrentParamSetDataMethodID = new OcaMethodID(DefLevel, 14);
		private OcaMethodID findObjectsByRoleMethodID = new OcaMethodID(DefLevel, 17);
		private OcaMethodID findObjectsByRoleRecursiveMethodID = new OcaMethodID(DefLevel, 18);
		private OcaMethodID findObjectsByLabelRecursiveMethodID = new OcaMethodID(DefLevel, 19);
		private OcaMethodID findObjectsByPathMethodID = new OcaMethodID(DefLevel, 20);

		/// <summary>
		/// Initializes a new instance of the <see cref="OcaBlock"/> class.
		/// </summary>
		public OcaBlock(IOcpGateway gateway, uint ONo) : base(gateway)
		{
			// The single-argument constructor chains here with object number 0.
			ClassName = "OcaBlock";
			ObjectNumber.Value = ONo;

			// The argument after the index is a separate number from the index itself, so swapping
			// the two would address the wrong member on the device.
			typeProp = new OcaPropertySync<OcaONo>(
				this,
				"Type",
				DefLevel, // level
				1, // index
				1,
				Ocp1AccessRight.ReadOnly);

			membersProp = new OcaPropertySync<OcaList<OcaObjectIdentification>>(
				this,
				"Members",
				DefLevel, // level
				2, // index
				5,
				Ocp1AccessRight.ReadOnly);

			signalPathsProp = new OcaPropertySync<OcaMap<OcaUInt16, OcaSignalPath>>(
				this,
				"SignalPaths",
				DefLevel, // level
				3, // index
				9,
				Ocp1AccessRight.ReadOnly);

			mostRecentParamSetIdentifierProp = new OcaPropertySync<OcaLibVolIdentifier>(
				this,
				"MostRecentParamSetIdentifier",
				DefLevel, // level
				4, // index
				11,
				Ocp1AccessRight.ReadOnly);

			globalTypeProp = new OcaPropertySync<OcaGlobalTypeIdentifier>(
				this,
				"GlobalType",
				DefLevel, // level
				5, // index
				15,
				Ocp1AccessRight.ReadOnly);

			oNoMapProp = new OcaPropertySync<OcaMap<OcaProtoONo, OcaONo>>(
				this,
				"ONoMap",
				DefLevel, // level
				6, // index
				16,
				Ocp1AccessRight.ReadOnly);
		}

		/// <summary>
		/// Gets the block type.
		/// </summary>
		public uint Type
		{
			// This reads the cached value only and makes no network call. It stays stale until
			// GetBlockType runs or the property sync updates it.
			get { return typeProp.CurrentValue.Value; }
		}

		/// <summary>
		/// Occurs when the block type changes.
		/// </summary>
		public event EventHandler TypeChanged
		{
			add
			{
				// All objects share one lock, so adding and removing handlers is serialized across
				// the whole object tree, not just this block.
				lock (OcaRoot.eventLock)
				{
					typeProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					typeProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the block type.
		/// </summary>
		public async Task<(OcaStatus Status, uint type)> GetBlockType()
		{
			// ConfigureAwait(false) means the code after the await may resume on a thread-pool
			// thread, so UI callers must marshal results themselves.
			var response = await typeProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, typeProp.ToString(), nameof(GetBlockType));
			// Type is read after the request, so it returns the cached value whatever the status
			// is. Check Status before trusting the number.
			return (response, Type);
		}

		/// <summary>
		/// Gets the members list.
		/// </summary>
		public List<OcaObjectIdentification> Members
		{
			// This returns the cached list's own Items list, so callers can see later replacements
			// or changes made to it.
			get { return membersProp.CurrentValue.Items; }
		}

		/// <summary>
		/// Occurs when the members list changes.
		/// </summary>
		public event EventHandler MembersChanged
		{
			add
			{
				lock (OcaRoot.eventLock)
				{
					membersProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					membersProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the members list.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaObjectIdentification> members)> GetMembers()
		{
			var response = await membersProp.GetValueAsync().ConfigureAwait(false);
			// The log text reads Members after the refresh, so the count reflects the cache even
			// when the request failed.
			LogResponse(response, $"[Returned {Members.Count} objects]", nameof(GetMembers));
			return (response, Members);
		}

		/// <summary>
		/// Constructs a member of an OCA block.
		/// </summary>
		/// <returns>Returns the status of the operation and the new ObjectNumber.</returns>
		public async Task<(OcaStatus Status, uint ONo)> ConstructMember(OcaClassID classID)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(classID);
			// The new object number comes back as the command's return value. Members is not
			// re-read here, so call GetMembers to see the new entry.
			var response = await membersProp.ExecuteCommand<OcaONo>(constructMemberMethodID, p).ConfigureAwait(false); 
			LogResponse(response.Status, $"[New ONo:{response.Item.Value}]", nameof(ConstructMember));
			// This returns a plain uint, while ConstructMemberUsingFactory returns the OcaONo
			// wrapper. The two overloads differ in return shape.
			return (response.Status, response.Item.Value);
		}

		/// <summary>
		/// Constructs a member of an OCA block using a factory.
		/// </summary>
		public async Task<(OcaStatus Status, OcaONo ONo)> ConstructMemberUsingFactory(OcaONo factoryONo)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(factoryONo);
			var response = await membersProp.ExecuteCommand<OcaONo>(constructMemberUsingFactoryMethodID, p).ConfigureAwait(false);
			LogResponse(response.Status, $"[New ONo:{response.Item.Value}]", nameof(ConstructMemberUsingFactory));
			// The wrapper is returned as is, so callers get the same OcaONo instance the response
			// carried.
			return (response.Status, response.Item);
		}

		/// <summary>
		/// Deletes a member of an OCA block.
		/// </summary>
		public async Task<OcaStatus> DeleteMember(OcaONo oNo)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(oNo);
			// The command has no return value, so only the status is passed back.
			var response = await membersProp.ExecuteCommand(deleteMemberMethodID, p).ConfigureAwait(false);
			LogResponse(response, $"", nameof(DeleteMember));
			return response;
		}

		/// <summary>
		/// Gets the members of the block and of all nested blocks.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaBlockMember> members)> GetMembersRecursive()
		{
			// The recursive listing returns OcaBlockMember entries, not OcaObjectIdentification,
			// and it is not stored in the Members cache.
			var response = await membersProp.ExecuteCommand<OcaList<OcaBlockMember>>(getMembersRecursiveMethodID).ConfigureAwait(false);			
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(GetMembersRecursive));
			return (response.Status, response.Item.Items);
		}

		/// <summary>
		/// Gets the list of signal paths.
		/// </summary>
		public OcaMap<OcaUInt16, OcaSignalPath> SignalPaths
		{
			// The whole cached map is exposed, so callers share the instance held by the property
			// sync.
			get { return signalPathsProp.CurrentValue; }
		}

		/// <summary>
		/// Occurs when the signal paths change.
		/// </summary>
		public event EventHandler SignalPathsChanged
		{
			add
			{
				lock (OcaRoot.eventLock)
				{
					signalPathsProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					signalPathsProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the signal paths.
		/// </summary>
		public async Task<(OcaStatus Status, OcaMap<OcaUInt16, OcaSignalPath> signalPaths)> GetSignalPaths()
		{
			var response = await signalPathsProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, $"[Returned {SignalPaths.Count} objects]", nameof(GetSignalPaths));
			return (response, SignalPaths);
		}

		/// <summary>
		/// Gets the signal paths recursively.
		/// </summary>
		public async Task<(OcaStatus Status, OcaMap<OcaUInt16, OcaSignalPath> signalPaths)> GetSignalPathsRecursive()
		{
			// The recursive result is returned to the caller only. SignalPaths keeps holding this
			// block's own paths.
			var response = await signalPathsProp.ExecuteCommand<OcaMap<OcaUInt16, OcaSignalPath>>(getSignalPathsRecursiveMethodID).ConfigureAwait(false);
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(GetSignalPathsRecursive));
			return (response.Status, response.Item);
		}

		/// <summary>
		/// Adds a specified signal path to the block.
		/// </summary>
		public async Task<(OcaStatus Status, ushort index)> AddSignalPath(OcaSignalPath path)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(path);
			// The device assigns the map key for the new path and returns it as the index.
			// DeleteSignalPath needs that same index.
			var response = await signalPathsProp.ExecuteCommand<OcaUInt16>(addSignalPathMethodID, p).ConfigureAwait(false);
			LogResponse(response.Status, $"[Index:{response.Item.Value}]", nameof(AddSignalPath));
			return (response.Status, response.Item.Value);
		}

		/// <summary>
		/// Delete the signal path with the specified index.
		/// </summary>
		public async Task<OcaStatus> DeleteSignalPath(OcaUInt16 index)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(index);
			var response = await signalPathsProp.ExecuteCommand(deleteSignalPathMethodID, p).ConfigureAwait(false);
			LogResponse(response, $"", nameof(DeleteSignalPath));
			return response;
		}

		/// <summary>
		/// Gets the MostRecentParamSetIdentifier property.
		/// </summary>
		public OcaLibVolIdentifier MostRecentParamSetIdentifier
		{
			get { return mostRecentParamSetIdentifierProp.CurrentValue; }
		}

		/// <summary>
		/// Occurs when the most recent param set identifier changes.
		/// </summary>
		public event EventHandler MostRecentParamSetIdentifierChanged
		{
			add
			{
				lock (OcaRoot.eventLock)
				{
					mostRecentParamSetIdentifierProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					mostRecentParamSetIdentifierProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the most recent param set identifier.
		/// </summary>
		public async Task<(OcaStatus Status, OcaLibVolIdentifier identifier)> GetMostRecentParamSetIdentifier()
		{
			var response = await mostRecentParamSetIdentifierProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, mostRecentParamSetIdentifierProp.ToString(), nameof(GetMostRecentParamSetIdentifier));
			return (response, MostRecentParamSetIdentifier);
		}

		/// <summary>
		/// Applies the most recent param set identifier to the block.
		/// </summary>
		public async Task<(OcaStatus Status, OcaLibVolIdentifier identifier)> ApplyParamSet()
		{
			// The identifier returned is the one the device reports after applying.
			// MostRecentParamSetIdentifier stays cached until it is refreshed.
			var response = await mostRecentParamSetIdentifierProp.ExecuteCommand<OcaLibVolIdentifier>(applyParamSetMethodID).ConfigureAwait(false);
			LogResponse(response.Status, $"{response.Item}", nameof(ApplyParamSet));
			return (response.Status, response.Item);
		}

		/// <summary>
		/// Gets the current parameter set data of the block.
		/// </summary>
		public async Task<(OcaStatus Status, OcaLibVolData_ParamSet data)> GetCurrentParamSetData()
		{
			var response = await mostRecentParamSetIdentifierProp.ExecuteCommand<OcaLibVolData_ParamSet>(getCurrentParamSetDataMethodID).ConfigureAwait(false);
			LogResponse(response.Status, $"", nameof(GetCurrentParamSetData));
			return (response.Status, response.Item);
		}

		/// <summary>
		/// Stores the current parameter set data.
		/// </summary>
		public async Task<OcaStatus> StoreCurrentParamSetData(OcaLibVolIdentifier identifier)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(1);

			// ...and add parameters to object property.
			p.ParameterList.Add(identifier);
			// The identifier tells the device where to store the data. The call returns only a
			// status.
			var response = await mostRecentParamSetIdentifierProp.ExecuteCommand(storeCurrentParamSetDataMethodID, p).ConfigureAwait(false);
			LogResponse(response, $"", nameof(StoreCurrentParamSetData));
			return response;
		}

		/// <summary>
		/// Gets the global type of the block.
		/// </summary>
		public OcaGlobalTypeIdentifier GlobalType
		{
			get { return globalTypeProp.CurrentValue; }
		}

		/// <summary>
		/// Occurs when the global type changes.
		/// </summary>
		public event EventHandler GlobalTypeChanged
		{
			add
			{
				lock (OcaRoot.eventLock)
				{
					globalTypeProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					globalTypeProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the global type of the block.
		/// </summary>
		public async Task<(OcaStatus Status, OcaGlobalTypeIdentifier globalType)> GetGlobalType()
		{
			var response = await globalTypeProp.GetValueAsync().ConfigureAwait(false);
			// The log reads the property sync's own ToString, so it shows whatever value is cached
			// after the request.
			LogResponse(response, globalTypeProp.ToString(), nameof(GetGlobalType));
			return (response, GlobalType);
		}

		/// <summary>
		/// Gets the ObjectNumber Map.
		/// </summary>
		public OcaMap<OcaProtoONo, OcaONo> ONoMap
		{
			get { return oNoMapProp.CurrentValue; }
		}

		/// <summary>
		/// Occurs when the ObjectNumber Map changes.
		/// </summary>
		public event EventHandler ONoMapChanged
		{
			add
			{
				lock (OcaRoot.eventLock)
				{
					oNoMapProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (OcaRoot.eventLock)
				{
					oNoMapProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Gets the map of translatable object numbers for objects that are members of the ONo (receiving) OCA block.
		/// </summary>
		public async Task<(OcaStatus Status, OcaMap<OcaProtoONo, OcaONo> oNoMap)> GetONoMap()
		{
			// The map's keys are prototype object numbers and its values are real object numbers.
			var response = await oNoMapProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, $"[Returned {ONoMap.Count} objects]", nameof(GetONoMap));
			return (response, ONoMap);
		}

		/// <summary>
		/// Finds member objects whose role contains the given name, with default search criteria.
		/// </summary>
		public Task<(OcaStatus Status, List<OcaObjectSearchResult> Match)> FindObjectsByRole(string searchName)
		{
			// This convenience overload fixes the comparison to Contains and uses a default class
			// ID. To change either, call the four-argument overload.
			var name = new OcaString(searchName);
			var cmpType = OcaStringComparisonType.Contains;
			var searchClassID = new OcaClassID();
			// The flag value is fixed. It selects which fields each search result carries, so use
			// the full overload to ask for other fields.
			var flags = new OcaObjectSearchResultFlags(27);

			return FindObjectsByRole(name, cmpType, searchClassID, flags); 
		}		

		/// <summary>
		/// Finds member objects by role.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaObjectSearchResult> Match)> FindObjectsByRole(OcaString searchName, OcaStringComparisonType	nameComparisonType, OcaClassID searchClassID, OcaObjectSearchResultFlags resultFlags)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(4);

			// ...and add parameters to object property.
			p.ParameterList.Add(searchName);
			// The enum is sent as a single byte, so every OcaStringComparisonType value must fit
			// in 0 to 255.
			p.ParameterList.Add(new OcaEnumItem((byte)nameComparisonType));
			// Parameter order must match the device method signature: name, comparison, class,
			// flags. Reordering these Add calls changes what is sent.
			p.ParameterList.Add(searchClassID);
			p.ParameterList.Add(resultFlags);
			var response = await membersProp.ExecuteCommand<OcaList<OcaObjectSearchResult>>(findObjectsByRoleMethodID, p).ConfigureAwait(false);
			// Each search returns its result list directly, and no cached property is updated by
			// it.
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(FindObjectsByRole));
			return (response.Status, response.Item.Items);
		}

		/// <summary>
		/// Finds objects by role in the block and all nested blocks.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaObjectSearchResult> Match)> FindObjectsByRoleRecursive(OcaString searchName, OcaStringComparisonType	nameComparisonType, OcaClassID searchClassID, OcaObjectSearchResultFlags resultFlags)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(4);

			// ...and add parameters to object property.
			p.ParameterList.Add(searchName);
			// The parameters follow the same order as FindObjectsByRole. Only the method index
			// differs.
			p.ParameterList.Add(new OcaEnumItem((byte)nameComparisonType));
			p.ParameterList.Add(searchClassID);
			p.ParameterList.Add(resultFlags);
			var response = await membersProp.ExecuteCommand<OcaList<OcaObjectSearchResult>>(findObjectsByRoleRecursiveMethodID, p).ConfigureAwait(false);
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(FindObjectsByRoleRecursive));
			return (response.Status, response.Item.Items);
		}

		/// <summary>
		/// Finds objects by label in the block and all nested blocks.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaObjectSearchResult> Match)> FindObjectsByLabelRecursive(OcaString searchName, OcaStringComparisonType	nameComparisonType, OcaClassID searchClassID, OcaObjectSearchResultFlags resultFlags)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(4);

			// ...and add parameters to object property.
			p.ParameterList.Add(searchName);
			// The parameters follow the same order as the role searches, but here the name is
			// matched against labels.
			p.ParameterList.Add(new OcaEnumItem((byte)nameComparisonType));
			p.ParameterList.Add(searchClassID);
			p.ParameterList.Add(resultFlags);
			var response = await membersProp.ExecuteCommand<OcaList<OcaObjectSearchResult>>(findObjectsByLabelRecursiveMethodID, p).ConfigureAwait(false);
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(FindObjectsByLabelRecursive));
			return (response.Status, response.Item.Items);
		}

		/// <summary>
		/// Finds objects by their name path.
		/// </summary>
		public async Task<(OcaStatus Status, List<OcaObjectSearchResult> Match)> FindObjectsByPath(OcaNamePath searchPath, OcaObjectSearchResultFlags resultFlags)
		{
			// Create parameter object to hold command parameters...
			var p = new Ocp1OutboundParameters(2);

			// ...and add parameters to object property.
			p.ParameterList.Add(searchPath);
			// A path search takes only the path and the flags. It uses no comparison type or class
			// filter.
			p.ParameterList.Add(resultFlags);
			var response = await membersProp.ExecuteCommand<OcaList<OcaObjectSearchResult>>(findObjectsByPathMethodID, p).ConfigureAwait(false);
			LogResponse(response.Status, $"[Returned {response.Item.Count} objects]", nameof(FindObjectsByPath));
			return (response.Status, response.Item.Items);
		}

		/// <summary>
		/// Gets the initial property values.
		/// </summary>
		protected override void GetInitialValue()
		{
			base.GetInitialValue();
		}
	}
}
