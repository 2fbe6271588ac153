/*
 * Connects an output port to an input port when executed. It turns two text expressions into ports
 * on element models and links the output into the input. Each expression is either a plain tag on
 * the action's own element or "elem:<point>\<tag>", which first finds the element wired to that
 * point. A tag may also end in "[idx:<ref>]", which is replaced by a numeric suffix taken from
 * whatever is linked to ref. After linking, ApplyParams reads an optional settings string to set
 * the input's merge mode, merge parameter and result bits.
 */
using System;

namespace ContManager
{
    public class ConnectAction : Action
    {
        private String _src;
        private String _dest;
        private ActionType _atype;
        /// <summary>
        /// Optional settings string such as "merge:MIN;param:5;res:1A2F;". Each key is searched for
        /// anywhere in it, and its value runs to the next ";". When it is empty, ApplyParams
        /// changes nothing.
        /// </summary>
        private String _outparam = String.Empty;
        private String KMerge = "merge:";
        private String KParam = "param:";
        private String KRes = "res:";
        private String KSep = ";";

        public ConnectAction(ActionType type, String src, String dest)
        {
            _src = src;
            _dest = dest;

            _atype = type;
        }


        public ConnectAction(ActionType type, String src, String dest, String outparam)
        {
            _src = src;
            _dest = dest;
            _atype = type;
            _outparam = outparam;
        }


        /// <summary>
        /// Works in either direction. If _src names an input, _dest must name an output; otherwise
        /// _src must be an output and _dest an input. If any expression fails to resolve, the call
        /// returns with nothing linked and no settings applied.
        /// </summary>
        public override void Execute()
        {
            InputPort inpRef = GetInputByExpression(_src);
            if (inpRef == null)
            {
                OutputPort outRef = GetOutputByExpression(_src);

                if (outRef == null) return;

                InputPort srcInp = GetInputByExpression(_dest);

                if (srcInp != null)
                {
                    srcInp.AddOutput(outRef);
                    ApplyParams(srcInp);
                }
                else return;
            }
            else
            {
                OutputPort desOutRef = GetOutputByExpression(_dest);
                if (desOutRef != null)
                {
                    inpRef.AddOutput(desOutRef);
                    ApplyParams(inpRef);
                }
                else return;
            }//else
        }//public void Execute()


        private void ApplyParams(InputPort srcInput)
        {
            if (_outparam == String.Empty) return;

            int pos = _outparam.IndexOf(KMerge);

            if (pos >= 0)
            {
                int pos1 = _outparam.IndexOf(KSep, pos + KMerge.Length);
                // When no terminator follows the key, IndexOf returns -1 and this test fails, so
                // the key is ignored.
                if (pos1 >= pos)
                {
                    String mergeStr = _outparam.Substring(pos + KMerge.Length, pos1 - (pos + KMerge.Length));
                    srcInput.Merging = MergeTypeFromString(mergeStr);
                }

            }//if (pos >= 0)

            pos = _outparam.IndexOf(KParam);

            if (pos >= 0)
            {
                int pos1 = _outparam.IndexOf(KSep, pos + KParam.Length);
                if (pos1 >= pos)
                {
                    String param = _outparam.Substring(pos + KParam.Length, pos1 - (pos + KParam.Length));
                    try
                    {
                        // A value that is not an integer leaves the previous MergeParam in place.
                        srcInput.MergeParam = Convert.ToInt32(param);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }

            }//if (pos >= 0)
            pos = _outparam.IndexOf(KRes);

            if (pos >= 0)
            {
                int pos1 = _outparam.IndexOf(KSep, pos + KRes.Length);
                if (pos1 >= pos)
                {
                    String resStr = _outparam.Substring(pos + KRes.Length, pos1 - (pos + KRes.Length));
                    // Only exactly four characters are used, one hex digit per 4-bit nibble, from
                    // the most significant down.
                    if (resStr.Length == 4)
                    {
                        ushort resProc = srcInput.ResultProc;
                        // Each pass shifts resProc left by one nibble and adds the next digit, so
                        // after four passes the 16-bit value holds only the new digits. Example:
                        // ResultProc 0xABCD and "1x2F" give 0x1B2F, because the invalid 'x' keeps
                        // the existing second nibble B.
                        for (int i = 0; i < resStr.Length; i++)
                        {
                            byte val = GetResVal(resStr, i, srcInput.ResultProc);
                            resProc *= 16;
                            resProc += val;
                        }
                        srcInput.ResultProc = resProc;
                    }
                }

            }//if (pos >= 0)

        }//private void ApplyParams(InputPort srcInput)

        private byte GetResVal(String resStr, int i, ushort p)
        {
            // Fallback nibble is the digit at position i of p, counted from the most significant:
            // i = 0 shifts by 12, i = 3 shifts by 0.
            byte val = (byte)((p >> 4 * (3 - i)) % 16);

            try
            {
                // Parsing accepts 0-9 and A-F in either case. Any other character throws, and the
                // fallback nibble is returned.
                val = Convert.ToByte(resStr.Substring(i, 1), 16);
            }
            catch
            {
                return val;
            }
            return val;
        }

        /// <summary>
        /// Maps the names used after "merge:" to MergeType, matching case exactly. Any other text,
        /// including lower case, falls back to ESingle.
        /// </summary>
        public static MergeType MergeTypeFromString(String mergeType)
        {
            switch (mergeType)
            {
                case "SINGLE":
                    return MergeType.ESingle;
            
                case "MIN":
                    return MergeType.EMin;
    
                case "MAX":
                    return MergeType.EMax;
     
                case "SUM":
                    return MergeType.ESum;
   
                case "ALL_EQ":
                    return MergeType.EAllEqalToParam;
 
                case "ANY_EQ":
                    return MergeType.EAnyEqalToParam;
      
                case "SUM_EQ":
                    return MergeType.ESumEqalToParam;
            
                 case "ALL_GT":
                    return MergeType.EAllGtThanParam;
          
                 case "ANY_GT":
                    return MergeType.EAnyGtThanParam;
               
                 case "SUM_GT":
                    return MergeType.ESumGtThanParam;
                   
                 case "ALL_LT":
                    return MergeType.EAllLtThanParam;
                    
                 case "ANY_LT":
                    return MergeType.EAnyLtThanParam;
                     
                 case "SUM_LT":
                    return MergeType.ESumLtThanParam;
            }

            return MergeType.ESingle;
        }


        public InputPort GetInputByExpression(String expr)
        {
            String tag = "";
            DdoModel dev = null;

            GetDeviceAndPointTag(expr, ref tag, ref dev);

            if (dev == null) return null;

            // An index placeholder must be expanded before lookup. If it cannot be expanded, the
            // result is null rather than a lookup with the raw bracket text.
            if (tag.Contains("[idx:"))
            {
                if (!ExpandTagWithIdx(ref tag)) return null;
            }

            InputPort inRef = dev.GetInputByTag(tag);
            return inRef;
        }


        public OutputPort GetOutputByExpression(String expr)
        {
            String tag = "";
            DdoModel dev = null;

            GetDeviceAndPointTag(expr, ref tag, ref dev);

            if (dev == null) return null;
            
            if (tag.Contains("[idx:"))
            {
                if (!ExpandTagWithIdx(ref tag)) return null;
            }
           
            OutputPort outRef = dev.GetOutputByTag(tag);
            return outRef;
        }


        /// <summary>
        /// Rewrites "Name[idx:ref]" to "Name_N". The text between "[idx:" and the last character,
        /// which is dropped as the closing bracket, is itself an expression and is resolved
        /// recursively. If ref is an input, N comes from the first tag of its first linked output;
        /// if it is an output, N comes from the first tag of the first input linked to it. Example:
        /// "Lamp[idx:Btn]", with Btn linked to an output tagged "Key_3", becomes "Lamp_3".
        /// </summary>
        private bool ExpandTagWithIdx(ref String tag)
        {
            int pos = tag.IndexOf("[idx:");
            String refName = tag.Substring(pos + 5, tag.Length - (pos + 5) - 1);
            InputPort inRef = GetInputByExpression(refName);
            if (inRef == null)
            {
                OutputPort outRef = GetOutputByExpression(refName);
                if (outRef == null)
                {
                    return false;
                }

                InputPort[] inputs = outRef.GetInputs();
                if (inputs.Length == 0 || !inputs[0].HasTags()) return false;

                int index = GetIndexFromTag(inputs[0].Tags[0]);
                
                // When the peer's tag has no numeric suffix, the tag is left unchanged and true is
                // still returned.
                if(index >= 0)
                    tag = tag.Substring(0, pos) + "_" + index;
            }
            else
            {
                if (inRef.OutputsCount() == 0) return false;

                OutputPort outRef = inRef.Output(0);

                if (!outRef.HasTags()) return false;

                int index = GetIndexFromTag(outRef.Tags[0]);

                if (index >= 0)
                    tag = tag.Substring(0, pos) + "_" + index;
            }

            return true;
        }


        /// <summary>
        /// Reads the integer after the last underscore. "Key_3" gives 3, while "Key", "_3"
        /// (underscore at position 0) and "Key_x" give -1.
        /// </summary>
        public int GetIndexFromTag(String tag)
        {
            int idx = -1;

            int pos = tag.LastIndexOf("_");
            if (pos > 0)
            {
                try
                {
                    idx = int.Parse(tag.Substring(pos + 1));
                }
                catch
                {
                    return -1;
                }
            }

            return idx;
        }



        /// <summary>
        /// Splits an expression into a device and a tag. Without a backslash, the whole text is a
        /// tag on this action's element. "elem:Door\Open" resolves the element connected to point
        /// "Door" and returns the tag "Open"; dev stays null if nothing is connected there.
        /// </summary>
        public void GetDeviceAndPointTag(String path, ref String tag, ref DdoModel dev)
        {
            int pos = path.IndexOf("\\");
            if (pos == -1)
            {
                dev = _elem;
                tag = path;
            }
            else
            {
                int pos1 = path.IndexOf("elem:");
                String connPointTag = path.Substring(pos1 + 5, pos - (pos1 + 5));
                dev = GetElemConnectedToPoint(connPointTag);
                tag = path.Substring(pos + 1);
            }
        }


        /// <summary>
        /// Looks connPointTag up on the action's own element. For an input, the answer is the
        /// element owning its first linked output. For an output, every manager's inputs are
        /// scanned for one that lists it, and the first match's element is returned. Returns null
        /// when the tag is unknown or nothing is linked.
        /// </summary>
        public DdoModel GetElemConnectedToPoint(String connPointTag)
        {
            DdoModel dev = null;
            InputPort inRef = _elem.GetInputByTag(connPointTag);
            if (inRef == null)
            {
                OutputPort outRef = _elem.GetOutputByTag(connPointTag);
                if (outRef == null)
                {
                    return null;
                }
                else
                {
                    ObjController app = ConfiguratorUI.MainManager;
                    for (int i = 0; i < app.GetObjectsCount(); i++)
                    {
                        DdoManager curContr = (DdoManager)app.GetObject(i);

                        foreach (InputPort inp in curContr.Model.Inputs)
                        {
                            for (int j = 0; j < inp.OutputsCount(); j++)
                            {
                                if (inp.Output(j) == outRef)
                                {
                                    dev = inp.ElementModel;
                                    return dev;
                                }
                            }
                        }
                    }
                    return null;
                }
            }
            else
            {
                if (inRef.OutputsCount() < 1) return null;
                else return inRef.Output(0).ElementModel;
            }
        }
    }
}
