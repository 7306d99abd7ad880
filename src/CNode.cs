/*
 * Wraps one native GenICam node handle as a .NET object that a property grid can show and edit.
 * The constructor reads the node's fixed metadata once, through the wrapper's J_Node_ calls, into
 * private fields. For a selector node it also builds child CNode objects, and for an enumeration
 * node it builds an IEnumValue array. AccessMode, Visibility, the limits and Value instead call
 * the device on every access, and they dispatch on the NodeType captured at construction. The
 * Value setter stores its argument in _CachedValue, which the getter returns when the node is not
 * readable. Register values pass through RegisterElementSize and SwapRegisterElements, so the
 * getter and the setter use one byte layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Net;

namespace SyviRel
{
    using static Jai_FactoryWrapper;

    /// <summary>
    /// An instance stores the handle it was given, and no member frees it. The metadata fields are
    /// a snapshot taken in the constructor. AccessMode, Visibility, Min, Max, Inc, Length, Address,
    /// EnumValues and Value query the native node on every get, so each read of them costs at least
    /// one native call.
    /// </summary>
    public class CNode
    {
        #region constructors

        /// <summary>
        /// If J_Node_GetName fails, every field keeps its default: NodeType stays UnknowNodeType
        /// and the names stay empty. Other return codes stored in myError are not checked, so a
        /// failed getter leaves its field at the default below.
        /// </summary>
        public CNode(IntPtr nodeHandle)
        {
            // Stored first, so that NodeHandle is valid for every later property call even when
            // the name read below fails and the constructor reads nothing else.
            _NodeHandle = nodeHandle;

            // One 1000-character buffer is reused for every string the constructor reads.
            // bufLength is passed by ref and may come back changed, so it is reset to the capacity
            // before each string call.
            StringBuilder myName = new StringBuilder(1000);
            UInt32 bufLength = (UInt32)myName.Capacity;

            EFactoryError myError;

            // _Name is assigned first inside this block because the enumeration loop further down
            // cuts each entry's full name by _Name.Length.
            if (Jai_FactoryWrapper.J_Node_GetName(nodeHandle, myName, ref bufLength, 0) == EFactoryError.Success)
            {
                // All new nodes must read the basic properties
                _Name = myName.ToString();
                myError = Jai_FactoryWrapper.J_Node_GetNameSpace(nodeHandle, ref _NameSpace);

                UInt32 flag = 0;

                // The native flag is 0 or nonzero, and only 0 means false. For example, 1 and 255
                // both set _IsCachable to true. The same test is used for the streamable,
                // deprecated and selector flags below.
                myError = Jai_FactoryWrapper.J_Node_GetIsCachable(nodeHandle, ref flag);
                if (flag == 0)
                {
                    _IsCachable = false;
                }
                else
                {
                    _IsCachable = true;
                }
                myError = Jai_FactoryWrapper.J_Node_GetCachingMode(nodeHandle, ref _CachingMode);
                myError = Jai_FactoryWrapper.J_Node_GetPollingTime(nodeHandle, ref _PollingTime);
                // Reset because the display-name call gets the same buffer and a fresh length
                // after the name read above.
                bufLength = (UInt32)myName.Capacity;
                myError = Jai_FactoryWrapper.J_Node_GetDisplayName(nodeHandle, myName, ref bufLength);
                _DisplayName = myName.ToString();
                // Fallback chain: an empty DisplayName takes Name, an empty ToolTip takes
                // DisplayName, and an empty Description takes ToolTip. A node whose XML gives only
                // the name Gain therefore shows Gain as its display name, tooltip and description.
                if (_DisplayName == "")
                {
                    _DisplayName = _Name;
                }

                bufLength = (UInt32)myName.Capacity;
                myError = Jai_FactoryWrapper.J_Node_GetToolTip(nodeHandle, myName, ref bufLength);
                _ToolTip = myName.ToString();
                if (_ToolTip == "")
                {
                    _ToolTip = _DisplayName;
                }

                bufLength = (UInt32)myName.Capacity;
                myError = Jai_FactoryWrapper.J_Node_GetDescription(nodeHandle, myName, ref bufLength);
                _Description = myName.ToString();
                if (Description == "")
                {
                    _Description = _ToolTip;
                }
                bufLength = (UInt32)myName.Capacity;
                // EventID has no fallback, so an empty result stays empty.
                myError = Jai_FactoryWrapper.J_Node_GetEventID(nodeHandle, myName, ref bufLength);
                _EventID = myName.ToString();

                myError = Jai_FactoryWrapper.J_Node_GetIsStreamable(nodeHandle, ref flag);
                if (flag == 0)
                {
                    _IsStreamable = false;
                }
                else
                {
                    _IsStreamable = true;
                }

                myError = Jai_FactoryWrapper.J_Node_GetIsDeprecated(nodeHandle, ref flag);
                if (flag == 0)
                {
                    _IsDeprecated = false;
                }
                else
                {
                    _IsDeprecated = true;
                }

                // Only selector nodes collect the nodes they select. Each one becomes a full
                // CNode, so building one node can build others, and those run this same
                // constructor.
                myError = Jai_FactoryWrapper.J_Node_GetIsSelector(nodeHandle, ref flag);
                if (flag != 0)
                {
                    _IsSelector = true;

                    UInt32 myCounter = 0;
                    // If the count call fails or returns 0, _SelectedNodes stays as the empty list
                    // created at field initialisation.
                    if ((Jai_FactoryWrapper.J_Node_GetNumOfSelectedFeatures(nodeHandle, ref myCounter) == EFactoryError.Success) && (myCounter > 0))
                    {
                        _SelectedNodes.Clear();
                        for (UInt32 i = 0; i < myCounter; i++)
                        {
                            IntPtr myNodeHandle = IntPtr.Zero;
                            // An index whose handle lookup fails, or that points back to this
                            // node's own handle, is skipped, so the list can hold fewer than
                            // myCounter entries. Skipping the node's own handle keeps the
                            // constructor from building a copy of itself, which would run this
                            // loop again.
                            if ((Jai_FactoryWrapper.J_Node_GetSelectedFeatureByIndex(nodeHandle, i, out myNodeHandle) == EFactoryError.Success) && (myNodeHandle != _NodeHandle))
                            {
                                _SelectedNodes.Add(new CNode(myNodeHandle));
                            }
                        }

                    }
                }


                // Selecting nodes
                UInt32 counter = 0;
                // Selecting nodes are kept by name only, not as CNode objects, so nothing recurses
                // here. Each index needs two successful calls, the handle lookup and then the name
                // read, and a failure at either step drops that entry.
                if ((Jai_FactoryWrapper.J_Node_GetNumOfSelectingFeatures(nodeHandle, ref counter) == EFactoryError.Success) && (counter > 0))
                {
                    _SelectingNodeNames.Clear();
                    for (UInt32 i = 0; i < counter; i++)
                    {
                        IntPtr selectingNodeHandle = IntPtr.Zero;
                        if (Jai_FactoryWrapper.J_Node_GetSelectingFeatureByIndex(nodeHandle, i, out selectingNodeHandle) == EFactoryError.Success)
                        {
                            // The shared buffer can be reused because each earlier text field was
                            // already copied out with ToString.
                            bufLength = (UInt32)myName.Capacity;
                            if (Jai_FactoryWrapper.J_Node_GetName(selectingNodeHandle, myName, ref bufLength, 0) == EFactoryError.Success)
                            {
                                _SelectingNodeNames.Add(myName.ToString());
                            }
                        }
                    }
                }
                // NodeType is read only after the text metadata. The type-specific reads below,
                // and Min, Max, Inc, Length, Address, NodeValueType and Value, all dispatch on it.
                // It starts as UnknowNodeType.
                myError = Jai_FactoryWrapper.J_Node_GetType(nodeHandle, ref _NodeType);
                myError = Jai_FactoryWrapper.J_Node_GetAlias(nodeHandle, out _AliasNodeHandle);

                // The four branches each read only what applies to that type. IFloat reads the
                // integer and enum aliases plus the display settings, ISwissKnife reads only the
                // display settings, and IInteger reads only the float alias. Other types keep the
                // defaults, for example DisplayPrecision stays 4 and the alias handles stay
                // IntPtr.Zero.
                if (NodeType == EConfNodeType.IFloat)
                {
                    myError = Jai_FactoryWrapper.J_Node_GetIntAlias(nodeHandle, ref _IntegerAliasNodeHandle);
                    myError = Jai_FactoryWrapper.J_Node_GetEnumAlias(nodeHandle, ref _EnumAliasNodeHandle);
                    myError = Jai_FactoryWrapper.J_Node_GetDisplayNotation(nodeHandle, ref _DisplayNotation);
                    myError = Jai_FactoryWrapper.J_Node_GetDisplayPrecision(nodeHandle, ref _DisplayPrecision);
                }
                else if (NodeType == EConfNodeType.ISwissKnife)
                {
                    myError = Jai_FactoryWrapper.J_Node_GetDisplayNotation(nodeHandle, ref _DisplayNotation);
                    myError = Jai_FactoryWrapper.J_Node_GetDisplayPrecision(nodeHandle, ref _DisplayPrecision);
                }
                else if (NodeType == EConfNodeType.IInteger)
                {
                    myError = Jai_FactoryWrapper.J_Node_GetFloatAlias(nodeHandle, ref _FloatAliasNodeHandle);
                }
                else if (NodeType == EConfNodeType.IEnumeration)
                {
                    // Builds the entry array once here. The EnumValues getter runs the same loop
                    // again and replaces this array, and FindEnumValue searches whichever array
                    // was stored last.
                    UInt32 numOfEnumEntries = 0;
                    myError = Jai_FactoryWrapper.J_Node_GetNumOfEnumEntries(nodeHandle, ref numOfEnumEntries);
                    if (numOfEnumEntries != 0)
                    {
                        _EnumValues = new IEnumValue[numOfEnumEntries];
                        for (UInt32 enumIdx = 0; enumIdx < numOfEnumEntries; enumIdx++)
                        {
                            IntPtr enumEntryNodeHandle;
                            myError = Jai_FactoryWrapper.J_Node_GetEnumEntryByIndex(nodeHandle, enumIdx, out enumEntryNodeHandle);

                            // The access mode is read per entry at construction time, so each
                            // IEnumValue records the mode of that moment. The EnumValues getter
                            // refreshes it only by rebuilding the whole array.
                            EConfAccessMode myEnumEntryAccessMode = EConfAccessMode._UndefinedAccesMode;
                            myError = Jai_FactoryWrapper.J_Node_GetAccessMode(enumEntryNodeHandle, ref myEnumEntryAccessMode);

                            Int64 enumEntryValue = 0;

                            bufLength = (UInt32)myName.Capacity;
                            myError = Jai_FactoryWrapper.J_Node_GetName(enumEntryNodeHandle, myName, ref bufLength, 0);
                            // The full entry name is taken to be "EnumEntry_", then the node name,
                            // one separator character and the entry name. The cut is by length
                            // only, and the prefix text is not checked. For node ExposureMode and
                            // full name EnumEntry_ExposureMode_Timed, the cut is 10 + 12 + 1 = 23
                            // characters, which leaves Timed. A full name shorter than the cut
                            // makes Substring throw ArgumentOutOfRangeException.
                            string enumEntryName = myName.ToString().Substring(("EnumEntry_".Length + _Name.Length + 1));

                            bufLength = (UInt32)myName.Capacity;
                            myError = Jai_FactoryWrapper.J_Node_GetDisplayName(enumEntryNodeHandle, myName, ref bufLength);
                            string enumEntryDisplayName = myName.ToString();
                            // Entries have a shorter fallback chain than nodes: an empty display
                            // name takes the short entry name, and an empty description takes the
                            // display name. There is no tooltip.
                            if (enumEntryDisplayName == "")
                            {
                                enumEntryDisplayName = enumEntryName;
                            }

                            bufLength = (UInt32)myName.Capacity;
                            myError = Jai_FactoryWrapper.J_Node_GetDescription(enumEntryNodeHandle, myName, ref bufLength);
                            string enumEntryDescription = myName.ToString();
                            if (enumEntryDescription == "")
                            {
                                enumEntryDescription = enumEntryDisplayName;
                            }

                            // The return code is not kept. enumEntryValue starts at 0, which is
                            // what the entry carries if the call leaves it unset.
                            Jai_FactoryWrapper.J_Node_GetEnumEntryValue(enumEntryNodeHandle, ref enumEntryValue);
                            _EnumValues[enumIdx] = new IEnumValue(enumEntryName, enumEntryDisplayName, enumEntryDescription, enumEntryValue, myEnumEntryAccessMode);

                        }
                    }
                }


                // Read custom properties
                StringBuilder myRepresentationPropertyValue = new StringBuilder(100);
                // Representation is read through the generic property lookup, which takes two
                // 100-character buffers. Only the first buffer's text is used, and the second is
                // passed because the call requires it.
                UInt32 myRepresentationPropertyValueLength = (UInt32)myRepresentationPropertyValue.Capacity;
                StringBuilder myDummyText = new StringBuilder(100);
                UInt32 myDummyTextLength = (UInt32)myDummyText.Capacity;
                if ((Jai_FactoryWrapper.J_Node_GetPropertyByName(NodeHandle, "Representation", myRepresentationPropertyValue, ref myRepresentationPropertyValueLength, myDummyText, ref myDummyTextLength) == EFactoryError.Success)
                    && (!myRepresentationPropertyValue.ToString().Equals("")))
                {
                    // Enum.Parse matches the text against EConfRepresentation's member names
                    // case-sensitively. Text that names no member makes it throw
                    // ArgumentException, and that exception leaves the constructor.
                    _Representation = (EConfRepresentation)System.Enum.Parse(_Representation.GetType(), myRepresentationPropertyValue.ToString());
                }

                // read the unit property
                StringBuilder myUnitPropertyValue = new StringBuilder(100);
                UInt32 myUnitPropertyValueLength = (UInt32)myUnitPropertyValue.Capacity; 
                // Only a successful, non-empty unit read sets _Unit, so a node without a unit
                // keeps the empty default and an unchanged DisplayName.
                if ((Jai_FactoryWrapper.J_Node_GetUnit(NodeHandle, myUnitPropertyValue, ref myUnitPropertyValueLength) == EFactoryError.Success)
                    && (!myUnitPropertyValue.ToString().Equals("")))
                {
                    _Unit = myUnitPropertyValue.ToString();
                    // The suffix is appended after ToolTip and Description took their fallbacks,
                    // so they hold the bare name. For DisplayName Exposure Time and unit us,
                    // DisplayName becomes Exposure Time (us) while ToolTip stays Exposure Time.
                    _DisplayName += " (" + _Unit + ")";
                }

                // and the DocuURL
                StringBuilder myDocuURL = new StringBuilder(100);
                UInt32 myDocuURLLength = (UInt32)myDocuURL.Capacity;
                // Same pattern as the unit: a failed or empty read leaves _DocuURL empty.
                if ((Jai_FactoryWrapper.J_Node_GetDocuURL(NodeHandle, myDocuURL, ref myDocuURLLength) == EFactoryError.Success)
                    && (!myDocuURL.ToString().Equals("")))
                {
                    _DocuURL = myDocuURL.ToString();
                }
            }
        }

        #endregion

        #region destructor

        /// <summary>
        /// The finalizer has an empty body, and no member of the class frees _NodeHandle.
        /// </summary>
        ~CNode()
        {
        }

        #endregion

        #region Private variables

        #region GenICam node properties

        //
        // GenICam node properties
        //
        private string _Name = "";
        /// <summary>
        /// Every text field starts empty and stays empty if the constructor's name read fails.
        /// Otherwise it is filled through the fallback chain in the constructor.
        /// </summary>
        private string _DisplayName = "";
        private string _ToolTip = "";
        private string _Description = "";
        private string _Unit = "";
        private string _DocuURL = "";
        /// <summary>
        /// The enum-typed fields start at their _Undefined members, and that is what callers see
        /// for any property that the constructor did not fill.
        /// </summary>
        private EConfNameSpace _NameSpace = EConfNameSpace._UndefinedNameSpace;
        private EConfRepresentation _Representation = EConfRepresentation._UndefinedRepresentation;


        /// <summary>
        /// IsCachable, CachingMode and PollingTime are read once and only reported. No code in the
        /// class uses them to decide when Value is read again.
        /// </summary>
        private bool _IsCachable = false;
        private EConfCachingMode _CachingMode = EConfCachingMode._UndefinedCachingMode;
        private Int64 _PollingTime = 0;


        private string _EventID = "";

        private EDisplayNotation _DisplayNotation = EDisplayNotation._UndefinedEDisplayNotation;
        /// <summary>
        /// Starts at 4 and is overwritten only for IFloat and ISwissKnife nodes. The public setter
        /// changes only this field.
        /// </summary>
        private Int64 _DisplayPrecision = 4;

        private bool _IsStreamable = false;
        private bool _IsDeprecated = false;
        private bool _IsSelector = false;
        /// <summary>
        /// Both lists are created at field initialisation, so their properties return an empty
        /// list, never null, for nodes that select nothing or are selected by nothing.
        /// </summary>
        private List<CNode> _SelectedNodes = new List<CNode>();
        private List<string> _SelectingNodeNames = new List<string>();


        private IntPtr _AliasNodeHandle = IntPtr.Zero;
        private IntPtr _FloatAliasNodeHandle = IntPtr.Zero;//Only for Integer nodes
        private IntPtr _IntegerAliasNodeHandle = IntPtr.Zero;//Only for Float nodes
        private IntPtr _EnumAliasNodeHandle = IntPtr.Zero;//Only for Enumeration nodes

        /// <summary>
        /// Stays UnknowNodeType when the constructor skips its reads. In that case Value returns
        /// the "UnknowNodeType: " label, and Min, Max and the register properties return null.
        /// </summary>
        private EConfNodeType _NodeType = EConfNodeType.UnknowNodeType;

        /// <summary>
        /// Stays null unless the node is an enumeration with at least one entry. The EnumValues
        /// getter and FindEnumValue read this field.
        /// </summary>
        private IEnumValue[] _EnumValues = null; // Only for Enumeration nodes

        //
        // Additional values needed by our .NET wrapping
        private IntPtr _NodeHandle = IntPtr.Zero;
        /// <summary>
        /// A free slot for callers. The class stores it and never reads it.
        /// </summary>
        private object _Tag = null;
        /// <summary>
        /// Holds the last value passed to the Value setter. It is stored before any write is tried,
        /// and the getter returns it whenever the node is not readable. It is null until the setter
        /// has run.
        /// </summary>
        private object _CachedValue = null;

        #endregion

        #endregion

        //
        // Publically available properties
        // Based on the private variables
        //

        #region GenICam node properties

        // --- Base node properties ---
        [Category("Names and Description"), Description("GenICam node name"), DisplayName("Name")]
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// DisplayName carries the " (unit)" suffix when the node has a unit, so it suits display
        /// but is not the node's Name.
        /// </summary>
        [Category("Names and Description"), Description("User friendly name for the node. If no DisplayName is not found in the XML-file the DisplayName will contain the Name value instead"), DisplayName("Display name")]
        public string DisplayName
        {
            get { return _DisplayName; }
        }

        [Category("Names and Description"), Description("Short description of the node. If no Tooltip is not found in the XML-file the Tooltip will contain the DisplayName value instead"), DisplayName("Tooltip")]
        public string ToolTip
        {
            get { return _ToolTip; }
        }

        [Category("Names and Description"), Description("Full description of the node. If no Description is not found in the XML-file the Description will contain the Tooltip value instead"), DisplayName("Description")]
        public string Description
        {
            get { return _Description; }
        }

        [Category("GenICam"), Description("GenICam name space"), DisplayName("Name space")]
        public EConfNameSpace NameSpace
        {
            get { return _NameSpace; }
        }

        [Category("GenICam"), Description("Representation"), DisplayName("Representation")]
        public EConfRepresentation Representation
        {
            get { return _Representation; }
        }

        /// <summary>
        /// The setters of DisplayNotation and DisplayPrecision change only the local fields.
        /// Nothing is sent to the device.
        /// </summary>
        [Category("GenICam"), Description("Display Notation"), DisplayName("Display Notation")]
        public EDisplayNotation DisplayNotation
        {
            get { return _DisplayNotation; }
            set { _DisplayNotation = value; }
        }

        [Category("GenICam"), Description("Display Precision"), DisplayName("Display Precision")]
        public Int64 DisplayPrecision
        {
            get { return _DisplayPrecision; }
            set { _DisplayPrecision = value; }
        }

        [Category("GenICam"), Description("Unit"), DisplayName("Unit")]
        public string Unit
        {
            get { return _Unit; }
        }

        [Category("GenICam"), Description("Documentation URL for the node"), DisplayName("Documentation URL")]
        public string DocuURL
        {
            get { return _DocuURL; }
        }

        // --- Caching node ---
        [Category("Caching"), Description("Is the node cachable or do we need to read it back once in a while"), DisplayName("Cachable?")]
        public bool IsCachable
        {
            get { return _IsCachable; }
        }

        [Category("Caching"), Description("GenICam caching mode"), DisplayName("Caching mode")]
        public EConfCachingMode CachingMode
        {
            get { return _CachingMode; }
        }

        [Category("Caching"), Description("Recommended polling time (in milliseconds)"), DisplayName("Polling time (ms)")]
        public Int64 PollingTime
        {
            get { return _PollingTime; }
        }

        [Category("GenICam"), Description("Event ID string"), DisplayName("Event ID")]
        public string EventID
        {
            get { return _EventID; }
        }

        // --- Streaming node ---
        [Category("GenICam"), Description("Is the node streamable"), DisplayName("Streamable?")]
        public bool IsStreamable
        {
            get { return _IsStreamable; }
        }

        [Category("GenICam"), Description("Is the node Deprecated"), DisplayName("Deprecated?")]
        public bool IsDeprecated
        {
            get { return _IsDeprecated; }
        }

        [Category("GenICam"), Description("Is the node a Selector Node?"), DisplayName("Selector?")]
        public bool IsSelector
        {
            get { return _IsSelector; }
        }
        /// <summary>
        /// Returns the stored list itself, so a caller can change its contents. ReadOnly(true) only
        /// stops a property grid from editing it.
        /// </summary>
        [Category("GenICam"), Description("Selected nodes (only if this is a Selector Node)"), DisplayName("Selected nodes"), ReadOnly(true)]
        public List<CNode> SelectedNodes
        {
            get { return _SelectedNodes; }
        }

        [Category("GenICam"), Description("Names of all Selecting nodes (only if other nodes are selectors for this node)"), DisplayName("Names of all Selecting nodes"), ReadOnly(true)]
        public List<string> SelectingNodeNames
        {
            get { return _SelectingNodeNames; }
        }

        [Category("GenICam"), Description("Is there another node that displays the same feature in a different way"), DisplayName("Alias node handle")]
        public IntPtr AliasNodeHandle
        {
            get { return _AliasNodeHandle; }
        }
        [Category("GenICam"), Description("Is there an IFloat node that displays the same feature as this IInteger node"), DisplayName("Float Alias node handle")]
        public IntPtr FloatAliasNodeHandle
        {
            get { return _FloatAliasNodeHandle; }
        }
        [Category("GenICam"), Description("Is there an IInteger node that displays the same feature as this IFloat node"), DisplayName("Integer Alias node handle")]
        public IntPtr IntegerAliasNodeHandle
        {
            get { return _IntegerAliasNodeHandle; }
        }
        [Category("GenICam"), Description("Is there an IEnumeration node that displays the same feature as this IFloat node"), DisplayName("Enumeration Alias node handle")]
        public IntPtr EnumAliasNodeHandle
        {
            get { return _EnumAliasNodeHandle; }
        }

        /// <summary>
        /// NodeType is set once in the constructor and never changes, so every type dispatch in the
        /// class sees the same value for the object's lifetime.
        /// </summary>
        [Category("GenICam"), Description("GenICam node type"), DisplayName("Node type")]
        public EConfNodeType NodeType
        {
            get { return _NodeType; }
        }

        [Category("Value and limits"), Description("If the node is of type IEnumeration, then the EnumValues array will contain the different enumeration values defined for the node"), DisplayName("Enumeration values")]
        public IEnumValue[] EnumValues
        {
            // Rebuilds the array from the device on every get, so entry access modes are current.
            // Each entry costs six native calls and the count costs one, so 10 entries take 61
            // calls per read. Non-enumeration nodes get null without any device call.
            get
            {
                if (NodeType == EConfNodeType.IEnumeration)
                {
                    // read the enum values from the node
                    StringBuilder myName = new StringBuilder(1000);
                    UInt32 bufLength = (UInt32)myName.Capacity;
                    UInt32 numOfEnumEntries = 0;
                    Jai_FactoryWrapper.J_Node_GetNumOfEnumEntries(_NodeHandle, ref numOfEnumEntries);
                    if (numOfEnumEntries != 0)
                    {
                        // Replacing the stored array also changes what FindEnumValue searches
                        // afterwards.
                        _EnumValues = new IEnumValue[numOfEnumEntries];
                        for (UInt32 enumIdx = 0; enumIdx < numOfEnumEntries; enumIdx++)
                        {
                            IntPtr enumEntryNodeHandle;
                            Jai_FactoryWrapper.J_Node_GetEnumEntryByIndex(_NodeHandle, enumIdx, out enumEntryNodeHandle);

                            EConfAccessMode myEnumEntryAccessMode = EConfAccessMode._UndefinedAccesMode;
                            Jai_FactoryWrapper.J_Node_GetAccessMode(enumEntryNodeHandle, ref myEnumEntryAccessMode);

                            Int64 enumEntryValue = 0;

                            bufLength = (UInt32)myName.Capacity;
                            Jai_FactoryWrapper.J_Node_GetName(enumEntryNodeHandle, myName, ref bufLength, 0);
                            // The same length-based prefix cut as in the constructor, which throws
                            // for the same names that are shorter than the cut.
                            string enumEntryName = myName.ToString().Substring(("EnumEntry_".Length + _Name.Length + 1));

                            bufLength = (UInt32)myName.Capacity;
                            Jai_FactoryWrapper.J_Node_GetDisplayName(enumEntryNodeHandle, myName, ref bufLength);
                            string enumEntryDisplayName = myName.ToString();
                            if (enumEntryDisplayName == "")
                            {
                                enumEntryDisplayName = enumEntryName;
                            }

                            bufLength = (UInt32)myName.Capacity;
                            Jai_FactoryWrapper.J_Node_GetDescription(enumEntryNodeHandle, myName, ref bufLength);
                            string enumEntryDescription = myName.ToString();
                            if (enumEntryDescription == "")
                            {
                                enumEntryDescription = enumEntryDisplayName;
                            }

                            Jai_FactoryWrapper.J_Node_GetEnumEntryValue(enumEntryNodeHandle, ref enumEntryValue);
                            _EnumValues[enumIdx] = new IEnumValue(enumEntryName, enumEntryDisplayName, enumEntryDescription, enumEntryValue, myEnumEntryAccessMode);

                        }
                    }
                    // With a count of zero, the array stored earlier is returned unchanged. It is
                    // null if the constructor also found no entries.
                    return _EnumValues;
                }
                else
                {
                    return null;
                }
            }
        }

        // --- .NET Specific
        // The Tag 
        [Browsable(false)]
        [Description("GenICam node Tag"), DisplayName("Tag")]
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        [Description("The handle of this node. This handle can be used for calling the Jai_FactoryWrapper.J_Node_xxx() functions"), DisplayName("Node handle")]
        public IntPtr NodeHandle
        {
            get { return _NodeHandle; }
        }




        #endregion

        //
        // Publically available properties
        // based on the node 'methods' or with more complex setup and/or error handling

        #region Methods
        /// <summary>
        /// Change the AccessMode of the node. This will overrule all automatically AccessMode
        /// handling within the SDK. It is recommended to set this back to _UndefinedAccesMode
        /// once your manual handling of the node is completed
        /// </summary>
        /// 
        [Category("Node Access"), Description("Current access mode of the node. The access mode might change at runtime depending on the values of other nodes."), DisplayName("Access mode")]
        public EConfAccessMode AccessMode
        {
            // The result code goes through ThrowFactoryException inside a catch-all, so a failed
            // read returns whatever myAccessMode holds, which is _UndefinedAccesMode unless the
            // call set it. The four Is* properties below build on this and never see an exception
            // from it.
            get
            {
                EConfAccessMode myAccessMode = EConfAccessMode._UndefinedAccesMode;
                try
                {
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetAccessMode(NodeHandle, ref myAccessMode));
                }
                catch (Exception)
                {
                }
                return myAccessMode;
            }
            // Any exception is swallowed, so a rejected mode gives the caller no sign of failure.
            // ImposeAccessMode further down returns the result code instead.
            set
            {
                try
                {
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_ImposeAccessMode(NodeHandle, value));
                }
                catch (Exception)
                {
                }
  
            }
        }
        [Category("GenICam"), Description("Current recommended visibility of the node"), DisplayName("Visibility")]
        public EConfVisibility Visibility
        {
            // The same pattern as AccessMode. A failed get yields _UndefinedVisibility unless the
            // call set it, a failed set is ignored, and ImposeVisibility returns the code instead.
            get
            {
                EConfVisibility visibility = EConfVisibility._UndefinedVisibility;
                try
                {
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetVisibility(NodeHandle,ref visibility));
                }
                catch (Exception)
                {
                }
                return visibility;
            }
            set
            {
                try
                {
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_ImposeVisibility(NodeHandle, value));
                }
                catch (Exception)
                {
                }
            }
        }

        // --- Limits ---
        [Category("Value and limits"), Description("Minimum value for the node. The value type depends on the node type"), DisplayName("Minimum")]
        public Object Min
        {
            // Unlike AccessMode, nothing here catches what ThrowFactoryException throws, so a
            // failed read reaches the caller. The boxed type follows NodeType: Int64 for IInteger
            // and double for IFloat. Every other type returns null, including ISwissKnife and
            // IConverter.
            get
            {
                if (NodeType == EConfNodeType.IInteger)
                {
                    Int64 myMin = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetMinInt64(NodeHandle, ref myMin));
                    return myMin;
                }
                else if (NodeType == EConfNodeType.IFloat)
                {
                    double myMin = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetMinDouble(NodeHandle, ref myMin));
                    return myMin;
                }
                else
                {
                    return null;
                }
            }
        }


        [Category("Value and limits"), Description("Maximum value for the node. The value type depends on the node type"), DisplayName("Maximum")]
        public Object Max
        {
            // The same dispatch and error handling as Min, returning the Int64 or double upper
            // bound.
            get
            {
                if (NodeType == EConfNodeType.IInteger)
                {
                    Int64 myMax = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetMaxInt64(NodeHandle, ref myMax));
                    return myMax;
                }
                else if (NodeType == EConfNodeType.IFloat)
                {
                    double myMax = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetMaxDouble(NodeHandle, ref myMax));
                    return myMax;
                }
                else
                {
                    return null;
                }
            }
        }


        [Category("Value and limits"), Description("Increment value for the node. The value type depends on the node type"), DisplayName("Increment")]
        public Object Inc
        {
            // The integer increment comes straight from the device. A float node reports its
            // increment only when the has-increment flag comes back nonzero, and otherwise the
            // preset 1.0 is returned as a boxed double.
            get
            {
                if (NodeType == EConfNodeType.IInteger)
                {
                    Int64 myInc = 1;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetInc(NodeHandle, ref myInc));
                    return myInc;
                }
                else if (NodeType == EConfNodeType.IFloat)
                {
                    double myInc = 1;
                    UInt32 flag = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetFloatHasInc(NodeHandle, ref flag));
                    if (flag != 0)
                    {
                        Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetFloatInc(NodeHandle, ref myInc));
                    }
                    return myInc;
                }
                else
                {
                    return null;
                }
            }
        }

        [Category("Value and limits"), Description("Length of a Register node (in bytes). The value type depends on the node type"), DisplayName("Length")]
        public Object Length
        {
            // Only the five register types have a length, returned as a boxed UInt64, and every
            // other type gets null. Value's register cases read this property, so each register
            // read or write queries the length first.
            get
            {
                if ((NodeType == EConfNodeType.IRegister) || (NodeType == EConfNodeType.IIntReg)
                    || (NodeType == EConfNodeType.IFloatReg)
                    || (NodeType == EConfNodeType.IStringReg)
                    || (NodeType == EConfNodeType.IMaskedIntReg))
                {
                    UInt64 Length = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetRegisterLength(NodeHandle, ref Length));
                    return Length;
                }
                else
                {
                    return null;
                }
            }
        }
        [Category("Value and limits"), Description("Address of a Register node. The value type depends on the node type"), DisplayName("Address")]
        public Object Address
        {
            // Serves the same five register types as Length. The address comes back as a boxed
            // UInt64 and is only reported, and Value never uses it.
            get
            {
                if ((NodeType == EConfNodeType.IRegister) || (NodeType == EConfNodeType.IIntReg)
                    || (NodeType == EConfNodeType.IFloatReg)
                    || (NodeType == EConfNodeType.IStringReg)
                    || (NodeType == EConfNodeType.IMaskedIntReg))
                {
                    UInt64 Address = 0;
                    Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_GetRegisterAddress(NodeHandle, ref Address));
                    return Address;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
        /// <summary>
        /// Each of the four Is* properties makes its own AccessMode query. When that query fails
        /// and yields _UndefinedAccesMode, the results are readable false, writable false,
        /// implemented true and available true, because the undefined mode is neither NI nor NA.
        /// </summary>
        [Category("Node Access"), Description("Is the node value readable. This is calculated based on the current access mode"), DisplayName("Readable?")]
        public bool IsReadable
        {
            get
            {
                EConfAccessMode myAccessMode = this.AccessMode;
                return ((myAccessMode == EConfAccessMode.RO) || (myAccessMode == EConfAccessMode.RW));
            }
        }
        [Category("Node Access"), Description("Is the node value writable. This is calculated based on the current access mode"), DisplayName("Writable?")]
        public bool IsWritable
        {
            get
            {
                EConfAccessMode myAccessMode = this.AccessMode;
                return ((myAccessMode == EConfAccessMode.WO) || (myAccessMode == EConfAccessMode.RW));
            }
        }
        [Category("Node Access"), Description("Is the node implemented. This is calculated based on the current access mode"), DisplayName("Implemented?")]
        public bool IsImplemented
        {
            get
            {
                EConfAccessMode myAccessMode = this.AccessMode;
                return (myAccessMode != EConfAccessMode.NI);
            }
        }
        [Category("Node Access"), Description("Is the node value available. This is calculated based on the current access mode"), DisplayName("Available?")]
        public bool IsAvailable
        {
            get
            {
                EConfAccessMode myAccessMode = this.AccessMode;
                return ((myAccessMode != EConfAccessMode.NA) && (myAccessMode != EConfAccessMode.NI));
            }
        }



        [Category("Value and limits"), Description("Managed datatype of the internal value representation of the node value"),DisplayName("Value type")]
        public System.Type NodeValueType
        {
            // Maps NodeType to a managed type without querying the device. Any type without its
            // own case, and UnknowNodeType, maps to string.
            get
            {
                if (NodeType != EConfNodeType.UnknowNodeType)
                {
                    switch (NodeType)
                    {
                        case EConfNodeType.INode:
                            return typeof(string);
                        case EConfNodeType.ICategory:
                            return typeof(string);
                        case EConfNodeType.IInteger:
                            return typeof(Int64);
                        case EConfNodeType.IEnumeration:
                            return typeof(string);
                        case EConfNodeType.IEnumEntry:
                            return typeof(string);
                        case EConfNodeType.IMaskedIntReg:
                            return typeof(Int64[]);
                        case EConfNodeType.IRegister:
                            return typeof(Byte[]);
                        case EConfNodeType.IIntReg:
                            return typeof(Int64[]);
                        case EConfNodeType.IFloat:
                            return typeof(double);
                        case EConfNodeType.IFloatReg:
                            return typeof(double[]);
                        case EConfNodeType.ISwissKnife:
                            return typeof(double);
                        case EConfNodeType.IIntSwissKnife:
                            return typeof(Int64);
                        case EConfNodeType.IIntKey:
                            return typeof(Int64);
                        case EConfNodeType.ITextDesc:
                            return typeof(string);
                        case EConfNodeType.IPort:
                            return typeof(string);
                        case EConfNodeType.IConfRom:
                            return typeof(string);
                        case EConfNodeType.IAdvFeatureLock:
                            return typeof(string);
                        case EConfNodeType.ISmartFeature:
                            return typeof(string);
                        case EConfNodeType.IStringReg:
                            return typeof(string);
                        case EConfNodeType.IBoolean:
                            return typeof(bool);
                        case EConfNodeType.ICommand:
                            return typeof(string);
                        case EConfNodeType.IConverter:
                            return typeof(double);
                        case EConfNodeType.IIntConverter:
                            return typeof(long);
                        case EConfNodeType.IChunkPort:
                            return typeof(string);
                        case EConfNodeType.INodeMap:
                            return typeof(string);
                        case EConfNodeType.INodeMapDyn:
                            return typeof(string);
                        case EConfNodeType.IDeviceInfo:
                            return typeof(string);
                        case EConfNodeType.ISelector:
                            return typeof(string);
                        case EConfNodeType.IPortConstruct:
                            return typeof(string);
                        default:
                            return typeof(string);
                    }
                }
                else
                {
                    return typeof(string);
                }
            }
        }

        [Category("Value and limits"), Description("Current value of the node. The value return type will depend on the GenICam node type"), DisplayName("Value")]
        public Object Value
        {
            // Each numeric, string or register case reads the device only when IsReadable is true,
            // and otherwise returns _CachedValue. The read's result code is kept in myError and
            // passed to ThrowFactoryException once, after the switch. Types without a case here,
            // such as IPort or ISelector, return null without reading the device.
            get
            {
                Object myRetVal = null;

                Int64 myInt64Value = 0;
                Double doubleValue = 0;
                StringBuilder stringbuilder = new StringBuilder(255);
                // Starts at 0, and each string-reading case sets it to its buffer's capacity just
                // before the call.
                UInt32 stringbuilderBufferLength = 0;
                IntPtr buffPointer = IntPtr.Zero;

                EFactoryError myError = EFactoryError.Success;

                if (NodeType != EConfNodeType.UnknowNodeType)
                {
                    switch (NodeType)
                    {
                        case EConfNodeType.INode:
                            {
                                // INode and ICategory have no value of their own, so a label with
                                // the type and name is returned and nothing is read.
                                myRetVal = "INode: " + Name;
                            }
                            break;
                        case EConfNodeType.ICategory:
                            {
                                myRetVal = "ICategory: " + Name;
                            }
                            break;
                        case EConfNodeType.IInteger:

                            // IsReadable queries the access mode again, so reading a readable
                            // integer makes two native calls.
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref myInt64Value);
                                myRetVal = myInt64Value;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        // Reads the current integer value and returns the matching IEnumValue,
                        // searched in order of the freshly read entries.
                        case EConfNodeType.IEnumeration:

                            stringbuilderBufferLength = (UInt32)stringbuilder.Capacity;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref myInt64Value);
                                for (int i = 0; i < EnumValues.Length; i++)
                                {
                                    if (EnumValues[i].Value == myInt64Value)
                                    {
                                        myRetVal = EnumValues[i];
                                        break;
                                    }
                                }
                                // No entry matched the device value, so the raw number is
                                // returned. With entries valued 0, 1 and 2, a device value of 3
                                // comes back as a boxed Int64 3, not an IEnumValue.
                                if (myRetVal == null)
                                {
                                    myRetVal = myInt64Value;
                                }
                            }
                            else
                            {
                                if (_CachedValue != null)
                                {
                                    myRetVal = _CachedValue;
                                }
                                else
                                {
                                    // Unlike the numeric cases, a non-readable enumeration with
                                    // nothing cached gives an empty string rather than null.
                                    myRetVal = "";
                                }
                            }


                            break;
                        case EConfNodeType.IMaskedIntReg:
                        case EConfNodeType.IIntReg:
                            // Length is a boxed UInt64 for these types, so Convert.ToUInt64
                            // unboxes it. The result sets both the element width and the array
                            // size.
                            UInt64 myLength = Convert.ToUInt64(Length);
                            // Eight bytes per element, or four where the length is not a multiple
                            // of 8. For example, an 8-byte register gives 1 element and a 12-byte
                            // one 3.
                            Int64[] arrayInt64 = new Int64[myLength / (UInt64)RegisterElementSize(myLength)];
                            if (IsReadable)
                            {
                                Byte[] registerBytes = new Byte[myLength];
                                // Pinning holds the managed byte array at a fixed address while
                                // the native call writes into it. The handle is freed once the
                                // conversion is done.
                                GCHandle gchandle = GCHandle.Alloc(registerBytes, GCHandleType.Pinned);
                                buffPointer = gchandle.AddrOfPinnedObject();
                                myError = Jai_FactoryWrapper.J_Node_GetValueRegister(NodeHandle, buffPointer, myLength);
                                if (myError == EFactoryError.Success)
                                {
                                    // For example, register bytes 00 00 01 00 give the value 256.
                                    // The swap is applied only after a successful read.
                                    SwapRegisterElements(registerBytes, myLength);
                                    for (int i = 0; i < arrayInt64.Length; i++)
                                    {
                                        // A 4-byte element is read as Int32 and widened to Int64
                                        // with its sign kept. After the swap, bytes FF FF FF FF
                                        // therefore give -1, not 4294967295.
                                        arrayInt64[i] = RegisterElementSize(myLength) == 8 ? BitConverter.ToInt64(registerBytes, i * 8) : BitConverter.ToInt32(registerBytes, i * 4);
                                    }
                                }
                                gchandle.Free();
                                // After a failed read the zero-filled array is still assigned, and
                                // the error code is raised after the switch.
                                myRetVal = arrayInt64;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IRegister:
                            myLength = Convert.ToUInt64(Length);
                            // The bytes come back exactly as read: there is no element grouping
                            // and no swap.
                            Byte[] arrayByte = new Byte[myLength];
                            if (IsReadable)
                            {
                                GCHandle gchandle = GCHandle.Alloc(arrayByte, GCHandleType.Pinned);
                                buffPointer = gchandle.AddrOfPinnedObject();
                                myError = Jai_FactoryWrapper.J_Node_GetValueRegister(NodeHandle, buffPointer, myLength);
                                gchandle.Free();
                                myRetVal = arrayByte;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IFloat:

                            doubleValue = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref doubleValue);
                                myRetVal = doubleValue;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IFloatReg:
                            myLength = Convert.ToUInt64(Length);
                            // Doubles of eight bytes, or floats of four where the length is not a
                            // multiple of 8, in the byte order of the integer registers.
                            double[] myDoubles = new double[myLength / (UInt64)RegisterElementSize(myLength)];
                            if (IsReadable)
                            {
                                Byte[] registerBytes = new Byte[myLength];
                                GCHandle gchandle = GCHandle.Alloc(registerBytes, GCHandleType.Pinned);
                                buffPointer = gchandle.AddrOfPinnedObject();
                                myError = Jai_FactoryWrapper.J_Node_GetValueRegister(NodeHandle, buffPointer, myLength);
                                gchandle.Free();

                                // Here the swap and the conversion run whatever the read returned.
                                // A failed read converts the zeroed buffer into 0.0 elements, and
                                // the code still reaches ThrowFactoryException after the switch.
                                SwapRegisterElements(registerBytes, myLength);
                                for (int i = 0; i < myDoubles.Length; i++)
                                {
                                    // A 4-byte element becomes a float that is then widened to
                                    // double, so it keeps float precision. For example, a stored
                                    // 0.1f comes back as 0.100000001490116.
                                    myDoubles[i] = RegisterElementSize(myLength) == 8 ? BitConverter.ToDouble(registerBytes, i * 8) : BitConverter.ToSingle(registerBytes, i * 4);
                                }
                                myRetVal = myDoubles;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        // ISwissKnife, IConverter and IIntConverter use the same read as IFloat or
                        // IInteger, and so do IIntSwissKnife and IIntKey. They differ only in
                        // which native getter they call: the double one or the Int64 one.
                        case EConfNodeType.ISwissKnife:

                            doubleValue = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref doubleValue);
                                myRetVal = doubleValue;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IIntSwissKnife:
                            myInt64Value = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref myInt64Value);
                                myRetVal = myInt64Value;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IIntKey:
                            myInt64Value = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref myInt64Value);
                                myRetVal = myInt64Value;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        // Each string case creates a fresh 255-character buffer and passes its
                        // capacity as the length.
                        case EConfNodeType.ITextDesc:
                            stringbuilder = new StringBuilder(255);
                            stringbuilderBufferLength = (UInt32)stringbuilder.Capacity;

                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, stringbuilder, ref stringbuilderBufferLength);
                                myRetVal = stringbuilder.ToString();
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IStringReg:
                            stringbuilder = new StringBuilder(255);
                            stringbuilderBufferLength = (UInt32)stringbuilder.Capacity;

                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, stringbuilder, ref stringbuilderBufferLength);
                                myRetVal = stringbuilder.ToString();
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        // A boolean is read as text, and only exactly "1" counts as true, so "0",
                        // "true" and an empty string all give false. When the node is not readable
                        // and nothing is cached, the result is false, not null.
                        case EConfNodeType.IBoolean:
                            {
                                stringbuilder = new StringBuilder(255);
                                stringbuilderBufferLength = (UInt32)stringbuilder.Capacity;

                                if (IsReadable)
                                {
                                    myError = Jai_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, stringbuilder, ref stringbuilderBufferLength);
                                    if (stringbuilder.ToString().Equals("1"))
                                    {
                                        myRetVal = true;
                                    }
                                    else
                                    {
                                        myRetVal = false;
                                    }
                                }
                                else
                                {
                                    if (_CachedValue != null)
                                    {
                                        myRetVal = _CachedValue;
                                    }
                                    else
                                    {
                                        myRetVal = false;
                                    }
                                }
                                break;
                            }
                        // Commands have no readable value, so a fixed label for the property grid
                        // is returned and nothing is read.
                        case EConfNodeType.ICommand:
                            myRetVal = "Push to Execute Command ---->";
                            break;
                        case EConfNodeType.IConverter:

                            doubleValue = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueDouble(NodeHandle, false, ref doubleValue);
                                myRetVal = doubleValue;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IIntConverter:
                            myInt64Value = 0;
                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref myInt64Value);
                                myRetVal = myInt64Value;
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                        case EConfNodeType.IDeviceInfo:
                            stringbuilder = new StringBuilder(255);
                            stringbuilderBufferLength = (UInt32)stringbuilder.Capacity;

                            if (IsReadable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_GetValueString(NodeHandle, false, stringbuilder, ref stringbuilderBufferLength);
                                myRetVal = stringbuilder.ToString();
                            }
                            else
                            {
                                myRetVal = _CachedValue;
                            }
                            break;
                    }
                }
                else
                {
                    // Used when the constructor left the type unknown, which includes the case
                    // where its name read failed.
                    myRetVal = "UnknowNodeType: " + Name;
                }

                // The only place the getter raises an error, after the return value is already
                // built. A successful read therefore returns normally.
                Jai_FactoryWrapper.ThrowFactoryException(myError);
                return myRetVal;
            }

            // Each case checks IsWritable, which is one more AccessMode query. When the node is
            // not writable the case does nothing and no error is raised. Types without a case
            // here, such as ISwissKnife, ITextDesc or IDeviceInfo, are only stored in the cache.
            set
            {
                EFactoryError myError = EFactoryError.Success;

                // Create a buffer to hold the value
                // Only used for registerbased features
                IntPtr myBuffPointer = IntPtr.Zero;
                // Stored before the type and IsWritable checks, so even a write that is skipped or
                // fails changes what the getter returns for a node that is not readable.
                _CachedValue = value;

                if (NodeType != EConfNodeType.UnknowNodeType)
                {
                    switch (NodeType)
                    {

                        case EConfNodeType.IInteger:

                            // A null value is skipped here, so null only clears the cache.
                            if ((value != null) && (IsWritable))
                            {
                                if (value is string)
                                {
                                    myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, (string)value);
                                }
                                else
                                {
                                    // A non-string value goes through ToString and Int64.Parse.
                                    // 42, 42L and the double 42 all parse, but the double 42.5
                                    // turns into "42.5" and Parse throws FormatException.
                                    myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                                }
                            }
                            break;
                        case EConfNodeType.IEnumeration:
                            if (IsWritable)
                            {
                                if (value is string)
                                {
                                    // EnumValues is read once into a local array, so the loop
                                    // works on a single snapshot of the device's entries.
                                    IEnumValue[] enumValues = this.EnumValues;
                                    for (int i = 0; i < enumValues.Length; i++)
                                    {
                                        IEnumValue enumValue = enumValues[i];
                                        // Matching is exact and case-sensitive, against either the
                                        // entry Name or the entry's own DisplayName. A string that
                                        // matches no entry writes nothing and raises no error.
                                        if (enumValue.Name.Equals(value) || enumValue.DisplayName.Equals(value))
                                        {
                                            myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, enumValue.Value);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (value is IEnumValue)
                                    {
                                        // An IEnumValue or a numeric value is written as its
                                        // integer with the second argument true, where the string
                                        // path above passes false.
                                        myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, true, ((IEnumValue)(value)).Value);
                                    }
                                    else
                                    {
                                        myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, true, Convert.ToInt64(value));
                                    }
                                }
                            }

                            break;
                        case EConfNodeType.IMaskedIntReg:
                        case EConfNodeType.IIntReg:
                            UInt64 myLength = Convert.ToUInt64(Length);
                            // The value must be an Int64[], as the getter gives it. For any other
                            // type the cast throws, before anything is pinned.
                            Int64[] array = (Int64[])value;
                            if (IsWritable)
                            {
                                // Each element is laid out as the getter reads it.
                                Byte[] registerBytes = new Byte[array.Length * RegisterElementSize(myLength)];
                                for (int i = 0; i < array.Length; i++)
                                {
                                    // For 4-byte elements each Int64 is cast to Int32, which keeps
                                    // only the low 32 bits. For example, 4294967297 is written as
                                    // 1.
                                    Array.Copy(RegisterElementSize(myLength) == 8 ? BitConverter.GetBytes(array[i]) : BitConverter.GetBytes((Int32)array[i]), 0, registerBytes, i * RegisterElementSize(myLength), RegisterElementSize(myLength));
                                }
                                // The same swap the getter uses turns host-order elements back
                                // into register order before the buffer is pinned and written.
                                SwapRegisterElements(registerBytes, myLength);
                                GCHandle gchandle = GCHandle.Alloc(registerBytes, GCHandleType.Pinned);
                                myBuffPointer = gchandle.AddrOfPinnedObject();
                                // Writes the smaller of the register length and the bytes of the
                                // array. For example, a register of 8 bytes with an array of 3
                                // elements gives min(8, 24) = 8 bytes.
                                myError = Jai_FactoryWrapper.J_Node_SetValueRegister(NodeHandle, myBuffPointer, Math.Min(myLength, Convert.ToUInt64(registerBytes.Length)));
                                gchandle.Free();
                            }
                            break;
                        case EConfNodeType.IRegister:

                            myLength = Convert.ToUInt64(Length);
                            Byte[] byteArray = value as Byte[];
                            if (IsWritable)
                            {
                                // The caller's own array is pinned and written as it is, with no
                                // copy and no swap. Min caps the size, so a 4-byte register given
                                // a 6-byte array receives only its first 4 bytes.
                                GCHandle gchandle = GCHandle.Alloc(value, GCHandleType.Pinned);
                                myBuffPointer = gchandle.AddrOfPinnedObject();
                                myError = Jai_FactoryWrapper.J_Node_SetValueRegister(NodeHandle, myBuffPointer, Math.Min(myLength, Convert.ToUInt64(byteArray.Length)));
                                gchandle.Free();
                            }

                            break;
                        case EConfNodeType.IFloat:
                            if (IsWritable)
                            {
                                // ToString and Double.Parse both use the current culture, so a
                                // boxed double round-trips through them. A string value is parsed
                                // in that culture too.
                                myError = Jai_FactoryWrapper.J_Node_SetValueDouble(NodeHandle, false, Double.Parse(value.ToString()));
                            }
                            break;
                        case EConfNodeType.IFloatReg:
                            myLength = Convert.ToUInt64(Length);
                            double[] doubleArray = value as double[];
                            if (IsWritable)
                            {
                                Byte[] registerBytes = new Byte[doubleArray.Length * RegisterElementSize(myLength)];
                                for (int i = 0; i < doubleArray.Length; i++)
                                {
                                    // For 4-byte elements each double is narrowed to the nearest
                                    // float, so 0.1 is stored as 0.1f and reads back as
                                    // 0.100000001490116.
                                    Array.Copy(RegisterElementSize(myLength) == 8 ? BitConverter.GetBytes(doubleArray[i]) : BitConverter.GetBytes((float)doubleArray[i]), 0, registerBytes, i * RegisterElementSize(myLength), RegisterElementSize(myLength));
                                }
                                SwapRegisterElements(registerBytes, myLength);
                                GCHandle gchandle = GCHandle.Alloc(registerBytes, GCHandleType.Pinned);
                                myBuffPointer = gchandle.AddrOfPinnedObject();
                                // Same rule as for integer registers: the smaller of the register
                                // length and the bytes of the array.
                                myError = Jai_FactoryWrapper.J_Node_SetValueRegister(NodeHandle, myBuffPointer, Math.Min(myLength, Convert.ToUInt64(registerBytes.Length)));
                                gchandle.Free();
                            }

                            break;
                        case EConfNodeType.IIntKey:
                            if (IsWritable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                            }
                            break;
                        case EConfNodeType.IStringReg:
                            // The value is cast directly to string, so a value of any other type
                            // throws InvalidCastException.
                            if (IsWritable) myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, (string)value);
                            break;
                        case EConfNodeType.IBoolean:
                            if (IsWritable)
                            {
                                if (value is bool)
                                {
                                    if ((bool)value)
                                    {
                                        myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "1");
                                    }
                                    else
                                    {
                                        myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "0");
                                    }
                                }
                                else
                                {
                                    // A non-bool value goes through Convert.ToInt64 and only 1
                                    // writes "1". For example, 2 or -1 writes "0".
                                    if (Convert.ToInt64(value) == 1)
                                    {
                                        myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "1");
                                    }
                                    else
                                    {
                                        myError = Jai_FactoryWrapper.J_Node_SetValueString(NodeHandle, false, "0");
                                    }
                                }
                            }
                            break;
                        case EConfNodeType.ICommand:
                            // The command runs whenever the node is writable, and the assigned
                            // value only lands in the cache. Assigning false still executes it.
                            if (IsWritable) myError = Jai_FactoryWrapper.J_Node_ExecuteCommand(NodeHandle);
                            break;
                        case EConfNodeType.IConverter:
                            if (IsWritable)
                            {
                                // An unbox cast, so only a boxed double works here. A boxed float
                                // or int throws InvalidCastException, unlike IFloat, which parses
                                // the value's text.
                                myError = Jai_FactoryWrapper.J_Node_SetValueDouble(NodeHandle, false, (double)value);
                            }
                            break;
                        case EConfNodeType.IIntConverter:
                            if (IsWritable)
                            {
                                myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, Int64.Parse(value.ToString()));
                            }
                            break;
                        case EConfNodeType.ISelector:
                            // An unbox cast that needs a boxed Int64, so a boxed int throws. The
                            // getter has no ISelector case, so reading Value back returns null.
                            if (IsWritable) myError = Jai_FactoryWrapper.J_Node_SetValueInt64(NodeHandle, false, (Int64)value);
                            break;

                    }
                }
                // Raises the code of whichever native write ran. It stays Success when no write
                // ran.
                Jai_FactoryWrapper.ThrowFactoryException(myError);
            }
        }

        /// <summary>
        /// Imposes an access mode on the node and returns the result code
        /// </summary>
        public EFactoryError ImposeAccessMode(EConfAccessMode accessMode)
        {
            // Returns the result code instead of throwing or swallowing it, so the caller can see
            // whether the native call succeeded.
            return Jai_FactoryWrapper.J_Node_ImposeAccessMode(NodeHandle, accessMode);
        }

        /// <summary>
        /// Imposes a visibility on the node and returns the result code
        /// </summary>
        public EFactoryError ImposeVisibility(EConfVisibility visibility)
        {
            return Jai_FactoryWrapper.J_Node_ImposeVisibility(NodeHandle, visibility);
        }

        /// <summary>
        /// Execute the node as a command node. Recomendation, first check "IsWritable" before executing
        /// the command.
        /// This method ignores the value property
        /// </summary>
        public void ExecuteCommand()
        {
            // Nodes of any other type do nothing and raise nothing. IsWritable is not checked
            // here.
            if (NodeType == EConfNodeType.ICommand)
            {
                Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_ExecuteCommand(NodeHandle));
            }
        }

        /// <summary>
        /// Searches the stored _EnumValues rather than reading the device. It therefore sees the
        /// array from the constructor or from the latest EnumValues get. All names are searched
        /// before any description, so a name match later in the array wins over an earlier
        /// description match. Non-exact mode is a case-insensitive substring test that returns the
        /// first hit: with entries Continuous, SingleFrame and MultiFrame, "frame" returns
        /// SingleFrame. An empty search string in non-exact mode matches the first entry.
        /// </summary>
        public IEnumValue FindEnumValue(string enumValueName, bool findExact)
        {
            if (this.NodeType == EConfNodeType.IEnumeration)
            {
                for (int i = 0; i < _EnumValues.Length; i++)
                {
                    if (findExact)
                    {
                        if (_EnumValues[i].Name.Equals(enumValueName))
                        {
                            return _EnumValues[i];
                        }
                    }
                    else
                    {
                        if (_EnumValues[i].Name.ToLower().Contains(enumValueName.ToLower()))
                        {
                            return _EnumValues[i];
                        }
                    }
                }
                // Reached only when no entry name matched. Descriptions follow the same exact or
                // substring rule as the names.
                for (int i = 0; i < _EnumValues.Length; i++)
                {
                    if (findExact)
                    {
                        if (_EnumValues[i].Description.Equals(enumValueName))
                        {
                            return _EnumValues[i];
                        }
                    }
                    else
                    {
                        if (_EnumValues[i].Description.ToLower().Contains(enumValueName.ToLower()))
                        {
                            return _EnumValues[i];
                        }
                    }
                }
            }
            return null;
        }


        #region helper class for the EnumValue and EnumValues properties

        /// <summary>
        /// IEnumValue class used by the CNode.EnumValue properties.
        /// Exposes the GenICam IEnumEntry names as properties
        /// </summary>
        [TypeConverterAttribute(typeof(EnumValueConverter))]
        public class IEnumValue
        {
            /// <summary>
            /// The fields are set only by the constructor and have no setters, so a change on the
            /// device shows up only in a newly built instance.
            /// </summary>
            private string myName;
            private string myDisplayName;
            private string myDescription;
            private Int64 myValue;

            [Description("Name of the IEnumEntry node"), DisplayName("GenICam Name")]
            public string Name
            {
                get { return myName; }
            }
            [Description("Display name of the IEnumEntry node"), DisplayName("Display name")]
            public string DisplayName
            {
                get { return myDisplayName; }
            }
            [Description("Description of the IEnumEntry node"), DisplayName("Description")]
            public string Description
            {
                get { return myDescription; }
            }
            [Description("Integer value of the IEnumEntry node"), DisplayName("Value")]
            public Int64 Value
            {
                get { return myValue; }
            }
            /// <summary>
            /// A snapshot of the entry's access mode. The Is* properties below apply the same rules
            /// to it as CNode's properties apply to the node's live mode.
            /// </summary>
            private EConfAccessMode myAccessMode = EConfAccessMode._UndefinedAccesMode;
            [Description("Access Mode of the IEnumEntry node"), DisplayName("Access mode")]
            public EConfAccessMode AccessMode
            {
                get { return myAccessMode; }
            }
            [Category("Node Access"), Description("Is the IEnumEntry node value readable. This is calculated based on the current access mode"), DisplayName("Readable?")]
            public bool IsReadable
            {
                get
                {
                    return ((myAccessMode == EConfAccessMode.RO) || (myAccessMode == EConfAccessMode.RW));
                }
            }
            [Category("Node Access"), Description("Is the IEnumEntry node value writable. This is calculated based on the current access mode"), DisplayName("Writable?")]
            public bool IsWritable
            {
                get
                {
                    return ((myAccessMode == EConfAccessMode.WO) || (myAccessMode == EConfAccessMode.RW));
                }
            }
            [Category("Node Access"), Description("Is the IEnumEntry node implemented. This is calculated based on the current access mode"), DisplayName("Implemented?")]
            public bool IsImplemented
            {
                get
                {
                    return (myAccessMode != EConfAccessMode.NI);
                }
            }
            [Category("Node Access"), Description("Is the IEnumEntry node value available. This is calculated based on the current access mode"), DisplayName("Available?")]
            public bool IsAvailable
            {
                get
                {
                    return ((myAccessMode != EConfAccessMode.NA) && (myAccessMode != EConfAccessMode.NI));
                }
            }

            public IEnumValue(string Name, string DisplayName, string Description, Int64 Value, EConfAccessMode AccessMode)
            {
                myName = Name;
                myDisplayName = DisplayName;
                myDescription = Description;
                myValue = Value;
                myAccessMode = AccessMode;
            }

            /// <summary>
            /// Returns DisplayName, so string concatenation and list controls show the display
            /// name, not the GenICam entry name.
            /// </summary>
            public override string ToString()
            {
                return DisplayName;
            }
        }
        /// <summary>
        /// Gives the property grid an IEnumValue as its DisplayName text while the entry can still
        /// be expanded into its properties. Any other conversion goes to ExpandableObjectConverter.
        /// </summary>
        internal class EnumValueConverter : ExpandableObjectConverter
        {
            public override object ConvertTo(
                ITypeDescriptorContext context,
                CultureInfo culture,
                object value,
                Type destType)
            {

                if ((destType == typeof(string)) && (value is IEnumValue))
                {
                    IEnumValue v = (IEnumValue)value;
                    return v.DisplayName;
                }
                return base.ConvertTo(context, culture, value, destType);

            }
        }

        #endregion
        /// <summary>
        /// Once a registerbased feature (ie an register node) has been updated
        /// then the node cache (gencam client internal address map cache) have been updated.
        /// This method can be used to invalidate this cache. Invalidation then forces a re-read of the
        /// address mappings the next time the register is accessed.
        /// Use this function if you are changing some of the device internal registers directly (using e.g a different protocol)
        /// </summary>
        public void Invalidate()
        {
            // Unlike the AccessMode setter, a failure here goes through ThrowFactoryException with
            // no catch, so it reaches the caller.
            Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.J_Node_Invalidate(NodeHandle));
        }

        /// <summary>
        /// Integer and float registers hold elements of 8 bytes, or of 4 where the register's
        /// length is not a multiple of 8.
        /// </summary>
        private static int RegisterElementSize(UInt64 registerLength)
        {
            // Register lengths 8, 16 and 0 give 8-byte elements, while 12 and 6 give 4-byte ones.
            // A 6-byte register yields 6 / 4 = 1 element in the getter arrays, and its last 2
            // bytes are ignored.
            return registerLength % 8 == 0 ? 8 : 4;
        }

        /// <summary>
        /// Register elements are in network byte order. On a little-endian host this reverses the
        /// bytes of each element, which turns register bytes into host order and back.
        /// </summary>
        private static void SwapRegisterElements(Byte[] bytes, UInt64 registerLength)
        {
            int size = RegisterElementSize(registerLength);
            // The IsLittleEndian test sits in the loop condition, so on a big-endian host the loop
            // leaves the buffer unchanged. The loop stops before any trailing partial element: in
            // a 6-byte buffer with 4-byte elements, bytes 4 and 5 stay as they are.
            for (int i = 0; BitConverter.IsLittleEndian && i + size <= bytes.Length; i += size)
            {
                Array.Reverse(bytes, i, size);
            }
        }


    }

}
