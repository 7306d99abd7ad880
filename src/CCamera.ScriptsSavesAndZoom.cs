/*
 * Adds script execution, settings export, register access, node lookup, image saving and zoom and
 * pan of the live display to the camera class. A script is either loaded from a file or passed in,
 * then validated and handed to a new ScriptWork that runs on its own thread; GetScriptLastCommand
 * reads that thread's progress under a lock. CreateSettingsScript walks the feature tree from Root
 * through GetSubFeatures and turns current values into Command entries. The save methods work on
 * LastImageInfo, LastRawImageInfo or ConvertedImageInfo, converting through a temporary image that
 * is freed after saving. Zoom and navigation share ZoomRatioX, ZoomRatioY and ImageOffset, send
 * them to the display window and redraw the last image only when displayLock is free.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace SyviRel
{
    public partial class CCamera
    {
        /// <summary>
        /// This method cen be called to find out the last executed command.
        /// </summary>
        /// <returns>Returns the last executed command of the script. Returns null when there is no script running or the script doesn't have any of the tested commands.</returns>
        public Command GetScriptLastCommand()
        {
            
            // The last command is reported only while the script thread is alive. Once a script
            // has ended, or before any run, null is returned even if LastCommand still holds a
            // value.
            if (m_ScriptThread != null && m_ScriptThread.IsAlive)
            {
                Command ret=null;
                // The script thread updates LastCommand under this same lock object. The reference
                // is copied out so the lock is held only for the read.
                lock (m_ScriptWork.LastCommandLockObject)
                {
                    if (m_ScriptWork.LastCommand != null)
                    {
                        ret = m_ScriptWork.LastCommand;
                    }
                }
                return ret;
            }

            return null;            
            
           

        }



        /// <summary>
        /// This method can be used to run a script automatically by setting the camera properties and saving pictures.
        /// </summary>
        /// <param name="filename">The script XML file that has to be loaded and executed</param>
        /// <returns>Returns a value between RunScriptResult enum depending on the result.</returns>
        public RunScriptResult RunScript(string filename)
        {
            // The error text is cleared first so it stays empty after a Success. Each failure
            // branch in this method except validation writes its own message here.
            m_ScriptErrorString = "";
            Script myScript;
            /*  Camera must be opened first!   */
            if (IsOpen == false)
            {
                m_ScriptErrorString = "Script Error: Camera connection is not Open. Please open connection before running any scripts!";
                return RunScriptResult.CameraNotOpen;
            }
            /*           Check also if camera is in ReadOnly mode             */
            if (IsReadOnly == true)
            {
                m_ScriptErrorString = "Script Error: Camera is connected in Read Only mode!\nPlease connect to the camera in Control mode instead before running any scripts!";
                return RunScriptResult.CameraReadOnly;
            }

            // Only one script may run at a time. A thread that is still alive gives
            // ScriptAlreadyRunning, while a finished thread is simply replaced below.
            if (m_ScriptThread != null && m_ScriptThread.IsAlive)
            {
                m_ScriptErrorString = "Script Error: Another script is already running! Please wait for it to finish before running the next script!";
                return RunScriptResult.ScriptAlreadyRunning;
            }
            // Any exception thrown while loading, validating, or creating or starting the thread
            // lands in the catch below. It is reported as UnableToLoadScript whatever its actual
            // cause.
            try
            {
                myScript = Script.LoadScript(filename);

                // A null result from LoadScript is reported the same way as an exception during
                // loading.
                if (myScript == null)
                {
                    m_ScriptErrorString = "Script Error: Unable to load the script file '" + filename + "'. This might be cause by a wrong XML syntax in the script file! Please select another script file.";
                    return RunScriptResult.UnableToLoadScript;
                }
                if (ValidateScript(myScript) == false)
                {
                    return RunScriptResult.ValidationError;
                }

                // A fresh ScriptWork is built for every run, so GetScriptLastCommand reads
                // progress of the current script only. All its fields are set before Start, so the
                // thread never sees a partly filled instance.
                m_ScriptWork = new ScriptWork();
                m_ScriptWork.EnableThread = true;
                m_ScriptWork.camera = this;
                m_ScriptWork.script = myScript;

                // The thread entry point is ScriptThread on this new instance, so all run state
                // lives in m_ScriptWork together with the camera reference given to it.
                ThreadStart myThreadDelegate = new ThreadStart(m_ScriptWork.ScriptThread);
                m_ScriptThread = new Thread(myThreadDelegate);
                if (m_ScriptThread == null)
                {
                    m_ScriptErrorString = "Script Error: Unable to create the script processing thread.";
                    return RunScriptResult.ScriptCreateError;
                }

                // Start returns at once. Success below means the script has begun, not that it has
                // finished, so callers follow it through GetScriptLastCommand or the thread state.
                m_ScriptThread.Start();
            }
            catch (Exception)
            {
                m_ScriptErrorString = "Script Error: Unable to load the script file '" + filename + "'. This might be cause by a wrong XML syntax in the script file! Please select another script file.";
                return RunScriptResult.UnableToLoadScript;
            }

            return RunScriptResult.Success;
        }

        /// <summary>
        /// This method can be used to run a script automatically by setting the camera properties and saving pictures.
        /// </summary>
        /// <param name="script">The script that has to be executed</param>
        /// <returns>Returns a value between RunScriptResult enum depending on the result.</returns>
        public RunScriptResult RunScript(Script script)
        {
            // Runs the same checks in the same order as the file-based overload, but without a try
            // block. Exceptions from ValidateScript or from starting the thread therefore reach
            // the caller instead of becoming a result code.
            m_ScriptErrorString = "";
            /*  Camera must be opened first!   */
            if (IsOpen == false)
            {
                m_ScriptErrorString = "Script Error: Camera connection is not Open. Please open connection before running any scripts!";
                return RunScriptResult.CameraNotOpen;
            }
            /*           Check also if camera is in ReadOnly mode             */
            if (IsReadOnly == true)
            {
                m_ScriptErrorString = "Script Error: Camera is connected in Read Only mode!\nPlease connect to the camera in Control mode instead before running any scripts!";
                return RunScriptResult.CameraReadOnly;
            }

            if (m_ScriptThread != null && m_ScriptThread.IsAlive)
            {
                m_ScriptErrorString = "Script Error: Another script is already running! Please wait for it to finish before running the next script!";
                return RunScriptResult.ScriptAlreadyRunning;
            }
            if (ValidateScript(script) == false)
            {
                return RunScriptResult.ValidationError;
            }

            // Replaces the previous ScriptWork. The check above has already ensured that no
            // earlier script thread is alive at this point.
            m_ScriptWork = new ScriptWork();
            m_ScriptWork.EnableThread = true;
            m_ScriptWork.camera = this;
            m_ScriptWork.script = script;

            ThreadStart myThreadDelegate = new ThreadStart(m_ScriptWork.ScriptThread);
            m_ScriptThread = new Thread(myThreadDelegate);
            if (m_ScriptThread != null)
            {
                m_ScriptThread.Start();
                return RunScriptResult.Success;
            }
            else
            {
                m_ScriptErrorString = "Script Error: Unable to create the script processing thread.";
                return RunScriptResult.ScriptCreateError;
            }

        }

        /// <summary>
        /// This function can be used to read all settings from the camera and save them in a script which can be opened by the RunScript command.
        /// </summary>
        /// <returns>The script generated from the current settings of the camera.</returns>
        public Script CreateSettingsScript()
        {
            Script SettingsScript;
            // The walk starts at the Root category and goes depth-first in the order
            // GetSubFeatures returns nodes. The generated commands therefore replay settings in
            // that same order.
            List<CNode> nodeList = GetSubFeatures("Root");
            SettingsScript = new Script();
            int level = 0;
            // The streamable choice is made once for the whole tree. If any implemented and
            // available non-category node anywhere is streamable, only streamable nodes are
            // exported; otherwise every readable and writable value node is.
            bool useStreamableFlag = IsStreamableFlagUsed(nodeList);
            AddNodeListToScript(nodeList,SettingsScript , ref level, useStreamableFlag);
            return SettingsScript;
        }

        /// <summary>
        /// Appends commands for one list of nodes and recurses into categories and into the nodes
        /// that a selector governs. Nodes that are not both implemented and available are skipped
        /// along with their children. level is raised on entry and lowered on exit, so it follows
        /// recursion depth through the ref calls.
        /// </summary>
        private void AddNodeListToScript(List<CNode> rootNodeList, Script SettingsScript, ref int level, bool useStreamableFlag)
        {
            level++;
            foreach (CNode node in rootNodeList)
            {
                if (node.IsImplemented && node.IsAvailable)
                {
                    if (node.NodeType == Jai_FactoryWrapper.EConfNodeType.ICategory)
                    {
                        // A category adds no command of its own; its children are fetched by name
                        // and appended in place.
                        List<CNode> subNodes = GetSubFeatures(node.Name);
                        AddNodeListToScript(subNodes, SettingsScript, ref level, useStreamableFlag);
                    }
                    else if (node.IsSelector == true)
                    {
                        // We are saving the only saving the selected value. All enumeration values are not interesting.
                        object selectedValue = node.Value;

                        // For a selector, each possible value is written to the camera in turn, a
                        // command for that value is added, and the nodes it selects are exported
                        // right after it. For example, an integer selector with Min 0, Max 2 and
                        // Inc 1 yields Sel=0 and its nodes, Sel=1 and its nodes, then Sel=2 and
                        // its nodes.
                        switch (node.NodeType)
                        {
                            case Jai_FactoryWrapper.EConfNodeType.IInteger:
                                for (Int64 value = Convert.ToInt64(node.Min); value <= Convert.ToInt64(node.Max); value += Convert.ToInt64(node.Inc))
                                {
                                    // Writing the value changes camera state, so SelectedNodes and
                                    // their values now reflect this selector setting when the
                                    // recursion reads them.
                                    node.Value = value;
                                    SettingsScript.CommandList.Add(new Command(node.Name, value.ToString()));
                                    AddNodeListToScript(node.SelectedNodes, SettingsScript, ref level, useStreamableFlag);
                                }
                                break;
                            case Jai_FactoryWrapper.EConfNodeType.IEnumeration:
                               CNode.IEnumValue[] enumerationValues = node.EnumValues;
                                for(int i=0;i<enumerationValues.Length;++i)
                                {
                                    CNode.IEnumValue enumValue = enumerationValues[i];
                                    // Entries that are not available are skipped, so neither a
                                    // command for them nor their dependent nodes appear in the
                                    // script.
                                    if (enumValue.IsAvailable)
                                    {
                                        node.Value = enumValue.Name;
                                        SettingsScript.CommandList.Add(new Command(node.Name, enumValue.Name));
                                        AddNodeListToScript(node.SelectedNodes, SettingsScript, ref level, useStreamableFlag);
                                    }
                                }
                                break;
                        }
                        // We are saving the only saving the selected value. All enumeration values are not interesting.
                        // So we return to selected value.
                        node.Value = selectedValue;
                        // After the loop the camera gets back the value read before it, and a
                        // final command re-selects that value. Replaying the script thus ends in
                        // the same selector state as now. Selector types other than integer and
                        // enumeration get only this final command.
                        SettingsScript.CommandList.Add(new Command(node.Name, selectedValue.ToString()));
                    }
                    else if (node.NodeType == Jai_FactoryWrapper.EConfNodeType.IInteger || node.NodeType == Jai_FactoryWrapper.EConfNodeType.IIntReg ||
                         node.NodeType == Jai_FactoryWrapper.EConfNodeType.IEnumeration || node.NodeType == Jai_FactoryWrapper.EConfNodeType.IFloat ||
                         node.NodeType == Jai_FactoryWrapper.EConfNodeType.IFloatReg || node.NodeType == Jai_FactoryWrapper.EConfNodeType.IBoolean ||
                         node.NodeType == Jai_FactoryWrapper.EConfNodeType.IStringReg)
                    {
                        // Only integer, integer register, enumeration, float, float register,
                        // boolean and string register nodes reach here; other types add nothing. A
                        // node is exported only when it is both readable and writable, and also
                        // streamable when the streamable flag is in use.
                        if (useStreamableFlag == true)
                        {
                            if (node.IsStreamable && node.IsWritable && node.IsReadable)
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, node.Value.ToString()));
                            }
                        }
                        else
                        {
                            if (node.IsWritable && node.IsReadable)
                            {
                                SettingsScript.CommandList.Add(new Command(node.Name, node.Value.ToString()));
                            }
                        }


                    }
                }
            }
            level--;
        }

        /// <summary>
        /// Searches the tree depth-first and returns true at the first streamable node it finds.
        /// Categories are entered through GetSubFeatures, and nodes that are not implemented and
        /// available are ignored along with their children. An empty list, or a tree with no
        /// streamable node, gives false.
        /// </summary>
        private bool IsStreamableFlagUsed(List<CNode> rootNodeList)
        {
            bool ret = false;
            foreach (CNode node in rootNodeList)
            {
                if (node.IsImplemented && node.IsAvailable)
                {
                    if (node.NodeType == Jai_FactoryWrapper.EConfNodeType.ICategory)
                    {
                        List<CNode> subNodes = GetSubFeatures(node.Name);
                        ret = IsStreamableFlagUsed(subNodes);
                        if (ret == true)
                        {
                            return true;
                        }
                    }
                    else if (node.IsStreamable == true)
                    {
                        ret = true;
                        return true;
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Writes one 32-bit register. HostToNetworkOrder puts the value in big-endian byte order
        /// on a little-endian host, so 0x00000001 is handed over as bytes 00 00 00 01.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError WriteRegister(long address, UInt32 value)
        {
            UInt32 tempValue = (UInt32)System.Net.IPAddress.HostToNetworkOrder((Int32)value);
            // The value is boxed and pinned so its address stays fixed during the native write.
            // The handle must be freed after the call, otherwise the box stays pinned.
            GCHandle myDataHandle = GCHandle.Alloc(tempValue, GCHandleType.Pinned);
            IntPtr pData = myDataHandle.AddrOfPinnedObject();
            UInt32 nToWrite = 4;
            // nToWrite is passed by reference. This method reports the returned error code, not
            // the count.
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Camera_WriteData(CameraHandle, address, pData, ref nToWrite);
            myDataHandle.Free();
            return ret;
        }

        /// <summary>
        /// Reads four bytes from the address and converts them back to host order with the same
        /// swap WriteRegister uses, since that swap undoes itself. value is left unchanged when the
        /// read does not succeed.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError ReadRegister(long address, ref UInt32 value)
        {
            // A pinned byte array gives the native call a fixed buffer. It is freed only after the
            // value has been read out of it.
            byte[] data = new byte[4];
            GCHandle myDataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr pData = myDataHandle.AddrOfPinnedObject();
            UInt32 nToRead = 4;
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Camera_ReadData(CameraHandle, address, pData, ref nToRead);
            if (ret == Jai_FactoryWrapper.EFactoryError.Success)
            {
                value = (UInt32)System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(pData));
            }
            myDataHandle.Free();
            return ret;
        }


        /// <summary>
        /// Looks the node up by name and returns its current value through a CNode wrapper. Returns
        /// null when the lookup does not report Success.
        /// </summary>
        public object GetNodeValue(string nodeName)
        {
            IntPtr node;
            if (Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, nodeName, out node) == Jai_FactoryWrapper.EFactoryError.Success)
            {
                return new CNode(node).Value;
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetNodeValue but returns the CNode wrapper itself, so callers
        /// can read its type, limits and flags. null means the lookup did not succeed.
        /// </summary>
        public CNode GetNode(string nodeName)
        {
            IntPtr node;
            if (Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, nodeName, out node) == Jai_FactoryWrapper.EFactoryError.Success)
            {
                return new CNode(node);
            }
            return null;
        }

        /// <summary>
        /// Asks for the number of children of the named feature, then fetches each one by index in
        /// that order. If the count call fails, the count stays zero and an empty list is returned.
        /// </summary>
        public List<CNode> GetSubFeatures(string ParentFeatureName)
        {
            UInt32 n_NumberOfSubFeatures = 0;
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Camera_GetNumOfSubFeatures(CameraHandle, ParentFeatureName, ref n_NumberOfSubFeatures);
            IntPtr node;

            List<CNode> ret_val = new List<CNode>();

            for (UInt32 k = 0; k < n_NumberOfSubFeatures; k++)
            {
                ret = Jai_FactoryWrapper.J_Camera_GetSubFeatureByIndex(CameraHandle, ParentFeatureName, k, out node);
                ret_val.Add(new CNode(node));

            }
            return ret_val;
        }
       

        /// <summary>
        /// Requests the next converted frame from the acquisition path and saves it to FileName.
        /// When acquisition is not running, it returns Error without waiting.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveNextFrame(string FileName)
        {

            if (_IsAcquisitionRunning == false)
            {
                return Jai_FactoryWrapper.EFactoryError.Error;
            }

            // Setting SaveNextImage asks for a frame. The loop polls every 10 ms and ends either
            // when other code resets the flag to false, taken here to mean ConvertedImageInfo
            // holds the new image, or after 10 seconds.
            SaveNextImage = true;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (SaveNextImage == true && sw.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }
            if (SaveNextImage == false)
            {
                // The converted buffer is freed right after saving, so ConvertedImageInfo is not
                // reused until the next request fills it.
                Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_SaveFile(ref ConvertedImageInfo, FileName);
                Jai_FactoryWrapper.J_Image_Free(ref ConvertedImageInfo);
                return ret;
            }
            else
            {
                // On timeout the flag is left true, ConvertedImageInfo is not touched, and Timeout
                // is returned.
                Console.Out.WriteLine("Timeout occured in getting next image!");
                return Jai_FactoryWrapper.EFactoryError.Timeout;
            }
        }



        /// <summary>
        /// Uses the same request-and-wait scheme as the other SaveNextFrame, but writes the file
        /// with the given format and encoder parameter.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveNextFrame(string FileName, Jai_FactoryWrapper.ESaveFileFormat FileFormat, byte EncoderParameter)
        {

            if (_IsAcquisitionRunning == false)
            {
                return Jai_FactoryWrapper.EFactoryError.Error;
            }

            SaveNextImage = true;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (SaveNextImage == true && sw.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }
            if (SaveNextImage == false)
            {
                Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_SaveFileEx(ref ConvertedImageInfo, FileName, FileFormat, EncoderParameter);
                Jai_FactoryWrapper.J_Image_Free(ref ConvertedImageInfo);
                return ret;
            }
            else
            {
                Console.Out.WriteLine("Timeout occured in getting next image!");
                return Jai_FactoryWrapper.EFactoryError.Timeout;
            }
        }

        /// <summary>
        /// Converts the last acquired image into a temporary buffer using the current interpolation
        /// algorithm and RGB gains, saves it and frees it. Returns NoData when no image has been
        /// captured yet.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastFrame(string FileName)
        {
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
                Jai_FactoryWrapper.ImageInfo tempImageInfo = new Jai_FactoryWrapper.ImageInfo();
                // J_Image_Malloc sizes tempImageInfo from LastImageInfo, and the conversion that
                // follows fills it.
                Jai_FactoryWrapper.J_Image_Malloc(ref LastImageInfo, ref tempImageInfo);
                Jai_FactoryWrapper.J_Image_FromRawToImage(ref LastImageInfo,ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_SaveFile(ref tempImageInfo, FileName);
                Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// Same conversion and save as SaveLastFrame, but the source is LastRawImageInfo.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastRawFrame(string FileName)
        {
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                Jai_FactoryWrapper.ImageInfo tempImageInfo = new Jai_FactoryWrapper.ImageInfo();
                Jai_FactoryWrapper.J_Image_Malloc(ref LastRawImageInfo, ref tempImageInfo);
                Jai_FactoryWrapper.J_Image_FromRawToImage(ref LastRawImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_SaveFile(ref tempImageInfo, FileName);
                Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// The Jai format is written straight from LastImageInfo with no conversion. Every other
        /// format goes through the allocate, convert, save and free steps below, and the code of
        /// the first failing step is returned at once.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastFrame(string FileName, Jai_FactoryWrapper.ESaveFileFormat FileFormat, byte EncoderParameter)
        {
            if (LastImageInfo.ImageBuffer == IntPtr.Zero)
            {
                return Jai_FactoryWrapper.EFactoryError.NoData;
            }
            if (FileFormat == Jai_FactoryWrapper.ESaveFileFormat.Jai)
            {
                return Jai_FactoryWrapper.J_Image_SaveFileEx(ref LastImageInfo, FileName, FileFormat, EncoderParameter);
            }
            Jai_FactoryWrapper.ImageInfo tempImageInfo = new Jai_FactoryWrapper.ImageInfo();
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_Malloc(ref LastImageInfo, ref tempImageInfo);
            // If allocation fails there is nothing to free, so the error returns directly. Later
            // failures free tempImageInfo before returning.
            if (ret != Jai_FactoryWrapper.EFactoryError.Success)
            {
                return ret;
            }
            ret = Jai_FactoryWrapper.J_Image_FromRawToImage(ref LastImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
            if (ret != Jai_FactoryWrapper.EFactoryError.Success)
            {
                Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
                return ret;
            }
            ret = Jai_FactoryWrapper.J_Image_SaveFileEx(ref tempImageInfo, FileName, FileFormat, EncoderParameter);
            if (ret != Jai_FactoryWrapper.EFactoryError.Success)
            {
                Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
                return ret;
            }
            // On success, the method's result is the result of freeing the temporary image.
            return Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
        }

        /// <summary>
        /// Same as the format-aware SaveLastFrame, but the source is LastRawImageInfo. Here
        /// conversion and save failures both fall through to a single free, and the code of the
        /// step that failed is returned.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastRawFrame(string FileName, Jai_FactoryWrapper.ESaveFileFormat FileFormat, byte EncoderParameter)
        {

            if (LastRawImageInfo.ImageBuffer == IntPtr.Zero)
            {
                return Jai_FactoryWrapper.EFactoryError.NoData;
            }
            if (FileFormat == Jai_FactoryWrapper.ESaveFileFormat.Jai)
            {
                return Jai_FactoryWrapper.J_Image_SaveFileEx(ref LastRawImageInfo, FileName, FileFormat, EncoderParameter);
            }
            Jai_FactoryWrapper.ImageInfo tempImageInfo = new Jai_FactoryWrapper.ImageInfo();
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.J_Image_Malloc(ref LastRawImageInfo, ref tempImageInfo);
            if (ret != Jai_FactoryWrapper.EFactoryError.Success)
                return ret;
            ret = Jai_FactoryWrapper.J_Image_FromRawToImage(ref LastRawImageInfo, ref tempImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);

            if (ret == Jai_FactoryWrapper.EFactoryError.Success)
                ret = Jai_FactoryWrapper.J_Image_SaveFileEx(ref tempImageInfo, FileName, FileFormat, EncoderParameter);

            Jai_FactoryWrapper.J_Image_Free(ref tempImageInfo);
            return ret;
        }

        /// <summary>
        /// Saves the taken image in RAW pixel format.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastFrameRaw(string FileName)
        {
            
            // Writes the stored buffer directly with J_Image_SaveFileRaw, without colour
            // conversion or gains.
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
                return Jai_FactoryWrapper.J_Image_SaveFileRaw(ref LastImageInfo, FileName);
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// Saves the last raw image in RAW pixel format.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError SaveLastRawFrameRaw(string FileName)
        {
            // Same direct write as SaveLastFrameRaw, but from LastRawImageInfo.
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                return Jai_FactoryWrapper.J_Image_SaveFileRaw(ref LastRawImageInfo, FileName);
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// Calling this will zoom in by a step of 1% each call.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError ZoomIn()
        {
            return ZoomIn(1);
        }

        /// <summary>
        /// Calling this will zoom in by a step of zoomSpeed%.
        /// </summary>
        /// <param name="zoomSpeed">x% zoom step per function call.</param>
        public Jai_FactoryWrapper.EFactoryError ZoomIn(int zoomSpeed)
        {
            // zoomSpeed is a step in percentage points of the zoom ratio. Values outside 1 to 100
            // are rejected before any state changes.
            if (zoomSpeed < 1 || zoomSpeed > 100)
            {
                return Jai_FactoryWrapper.EFactoryError.InvalidParameter;
            }
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            // Zooming acts only on a display window with stretched live video. Otherwise no state
            // changes and NoData is returned.
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo) 
            {
                // ZoomRatioX and ZoomRatioY are the percentage of the acquisition size that is
                // shown, so zooming in lowers them, down to 1. The centre is captured before the
                // change so the view shrinks around the same point.
                Point centerPosition = CalculateCenter();
                ZoomRatioX -= Convert.ToDouble(zoomSpeed);
                if (ZoomRatioX < 1)
                {
                    ZoomRatioX = 1;
                }
                ZoomRatioY -= Convert.ToDouble(zoomSpeed);
                if (ZoomRatioY < 1)
                {
                    ZoomRatioY = 1;
                }
                // Example with width 1000: ratio 50 and offset X 100 give centre 350. ZoomIn(10)
                // makes the ratio 40, and AdjustImageOffset then sets X to 350 - 200 = 150.
                AdjustImageOffset(centerPosition);
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                // The redraw is tried only if displayLock can be taken at once. If another thread
                // holds it, the redraw is skipped and the offset call's result is returned.
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }


        /// <summary>
        /// Places the visible region so its centre stays at centerPosition. Each offset is the
        /// centre minus half the visible size, where the visible size is the ratio's percentage of
        /// the acquisition size, and each is clamped to between 0 and the full width or height.
        /// Integer division truncates, so ratio 33 with width 1001 gives 33*1001/100/2 = 165.
        /// </summary>
        private void AdjustImageOffset(Point centerPosition)
        {
            ImageOffset.X = centerPosition.X - Convert.ToInt32(ZoomRatioX) * AcquisitionSize.Width / 100 / 2;
            if (ImageOffset.X < 0)
            {
                ImageOffset.X = 0;
            }
            if (ImageOffset.X > AcquisitionSize.Width)
            {
                ImageOffset.X = AcquisitionSize.Width;
            }

            ImageOffset.Y = centerPosition.Y - Convert.ToInt32(ZoomRatioY) * AcquisitionSize.Height / 100 / 2;
            if (ImageOffset.Y < 0)
            {
                ImageOffset.Y = 0;
            }
            if (ImageOffset.Y > AcquisitionSize.Height)
            {
                ImageOffset.Y = AcquisitionSize.Height;
            }
        }

        /// <summary>
        /// Returns the centre of the visible region in image pixels: half the visible size plus the
        /// current offset. With ratio 100 and offset 0 this is the image centre.
        /// </summary>
        private Point CalculateCenter()
        {
            Point centerPosition = new Point();
            centerPosition.X = Convert.ToInt32(ZoomRatioX) * AcquisitionSize.Width / 100 / 2 + ImageOffset.X;
            centerPosition.Y = Convert.ToInt32(ZoomRatioY) * AcquisitionSize.Height / 100 / 2 + ImageOffset.Y;
            return centerPosition;
        }

        /// <summary>
        /// Calling this will zoom out by a step of 1% each call.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError ZoomOut()
        {
            return ZoomOut(1);
        }

        /// <summary>
        /// Calling this will zoom out by a step of zoomSpeed%.
        /// </summary>
        /// <param name="zoomSpeed">x% zoom step per function call.</param>
        public Jai_FactoryWrapper.EFactoryError ZoomOut(int zoomSpeed)
        {
            if (zoomSpeed < 1 || zoomSpeed > 100)
            {
                return Jai_FactoryWrapper.EFactoryError.InvalidParameter;
            }
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            // Zooming out raises the ratios, capped at 100, which shows the full acquisition size.
            // The centre, offset and redraw steps are the same as in ZoomIn.
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                Point centerPosition = CalculateCenter();
                ZoomRatioX += Convert.ToDouble(zoomSpeed);
                if (ZoomRatioX > 100)
                {
                    ZoomRatioX = 100;
                }
                ZoomRatioY += Convert.ToDouble(zoomSpeed);
                if (ZoomRatioY > 100)
                {
                    ZoomRatioY = 100;
                }
                AdjustImageOffset(centerPosition);
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }


        /// <summary>
        /// returns the image to 100% scale;
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError ZoomReset()
        {
            // A ratio of 100 shows the whole image, and the offset is recomputed from the old
            // centre. For example, centre 350 on width 1000 gives 350 - 500, which is clamped to
            // 0.
            return ZoomDirect(100);
        }

        /// <summary>
        /// directly set zoom to specific
        /// </summary>
        /// <param name="zoomPosition">between 1 and 100%</param>
        public Jai_FactoryWrapper.EFactoryError ZoomDirect(int zoomPosition)
        {
            // Sets both ratios to the same value, so any earlier difference between ZoomRatioX and
            // ZoomRatioY is dropped. The current centre is kept, as in ZoomIn.
            if (zoomPosition < 1 || zoomPosition > 100)
            {
                return Jai_FactoryWrapper.EFactoryError.InvalidParameter;
            }
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo) 
            {
                Point centerPosition = CalculateCenter();
                ZoomRatioX = Convert.ToDouble(zoomPosition);
                ZoomRatioY = Convert.ToDouble(zoomPosition);
                AdjustImageOffset(centerPosition);
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }


        /// <summary>
        /// Calling this will navigate window left and up by 1 pixel. can be called mutiple time if figure is bigger than window.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError NavigateLeftUp()
        {
            return NavigateLeftUp(1);
        }
        /// <summary>
        /// Calling this will navigate window left and up by a stepSize if figure is bigger than window.
        /// </summary>
        /// <param name="stepSize">step per function call. This must be integer</param>
        public Jai_FactoryWrapper.EFactoryError NavigateLeftUp(int stepSize)
        {
            // Moves the offset by stepSize on both axes and clamps each at 0. The zoom ratios are
            // left as they are.
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                // Lowering X and Y moves the visible region toward the top-left corner of the
                // image.
                ImageOffset.X -= stepSize;
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }
                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }
                // The current ratios are passed unchanged, so only the pan position changes in the
                // window.
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

       
        /// <summary>
        /// Calling this will navigate window up by 1 pixel. can be called mutiple time if figure is bigger than window.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError NavigateUp()
        {
            return NavigateUp(1);
        }
        /// <summary>
        /// Calling this will navigate window up by a stepSize  if figure is bigger than window.
        /// </summary>
        /// <param name="stepSize">step per function call. This must be integer</param>
        public Jai_FactoryWrapper.EFactoryError NavigateUp(int stepSize)
        {
            // Only Y changes. It is clamped at 0 so the view cannot move above the top of the
            // image.
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// Calling this will navigate window right and up by 1 pixel. can be called mutiple time if figure is bigger than window.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError NavigateRightUp()
        {
            return NavigateRightUp(1);
        }
        /// <summary>
        /// Calling this will navigate window right and up by a stepSize if figure is bigger than window.
        /// </summary>
        /// <param name="stepSize">step per function call. This must be integer</param>
        public Jai_FactoryWrapper.EFactoryError NavigateRightUp(int stepSize)
        {
            // X grows by stepSize and Y shrinks by stepSize, with Y clamped at 0. The new offset
            // is then sent to the window, and the last image is redrawn if displayLock is free.
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                ImageOffset.X += stepSize;
                ImageOffset.Y -= stepSize;
                if (ImageOffset.Y < 0)
                {
                    ImageOffset.Y = 0;
                }
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }

        /// <summary>
        /// Calling this will navigate window left by 1 pixel. can be called mutiple time if figure is bigger than window.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError NavigateLeft()
        {
            return NavigateLeft(1);
        }
        /// <summary>
        /// Calling this will navigate window left by a stepSize if figure is bigger than window.
        /// </summary>
        /// <param name="stepSize">step per function call. This must be integer</param>
        public Jai_FactoryWrapper.EFactoryError NavigateLeft(int stepSize)
        {
            // Only X changes. It is clamped at 0 so the view stops at the left edge of the image.
            Jai_FactoryWrapper.EFactoryError ret = Jai_FactoryWrapper.EFactoryError.Success;
            if (WindowHandle != IntPtr.Zero && _StretchLiveVideo)
            {
                ImageOffset.X -= stepSize;
                if (ImageOffset.X < 0)
                {
                    ImageOffset.X = 0;
                }
                ret = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                if (Monitor.TryEnter(displayLock))
                {
                    if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                    {
                        ret = Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref LastImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                    }
                    Monitor.Exit(displayLock);
                }
                return ret;
            }
            return Jai_FactoryWrapper.EFactoryError.NoData;
        }
    }
}
