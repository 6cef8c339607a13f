/*
 * Holds a string ID and, for every operation, fetches the matching ScriptObject from the
 * ScriptEngine singleton with GetScriptObject(ID). It then reads or writes the reflected field or
 * property on that object's OriginalObject. Value returns the current value as text. SetAnyValue
 * parses text according to ObjectType, and the typed SetValue overloads pass values straight on;
 * both routes end in SetValueWithType. Value and SetAnyValue are the names used on c in the
 * statements Console generates.
 */
using System;
using System.Reflection;

namespace LUAScriptEngine
{
    /// <summary>
    /// A reference for accessing internal values
    /// </summary>
    public class ScriptObjectReference
    {
        public ScriptObjectReference()
        {
            // Starts as a new GUID string; lookups use whatever ID holds, so it can be replaced
            // afterwards.
            ID = System.Guid.NewGuid().ToString();
        }

        public string ID
        {
            get;
            set;
        }

        private bool IsClass()
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(ID);

            // True for value types such as int or Vector3 and false for reference types.
            return (so.ObjectType.IsValueType);
        }

        public bool IsItClass
        {
            get
            {
                return IsClass();
            }
        }

        public string Value
        {
            get
            {
                ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(ID);

                // A null member, or a member that is neither property nor field, gives an empty
                // string; a null member value makes ToString throw.
                if (so.MemberInfoData != null)
                {
                    MemberInfo mi = (MemberInfo)so.MemberInfoData;

                    if (mi.MemberType == MemberTypes.Property)
                    {
                        PropertyInfo piCol = (PropertyInfo)so.MemberInfoData;
                        return piCol.GetValue(so.OriginalObject, null).ToString();
                    }
                    else if (mi.MemberType == MemberTypes.Field)
                    {
                        FieldInfo fiCol = (FieldInfo)so.MemberInfoData;
                        return fiCol.GetValue(so.OriginalObject).ToString();
                    }
                }

                return string.Empty;
            }
        }

        public void SetAnyValue(string value)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(ID);

            // Any other ObjectType is ignored silently. For bool, int and float, text that does
            // not parse throws out of this method, since there is no try here; Convert.ToSingle
            // reads the text using the current culture.
            if (so.ObjectType == typeof(bool))
            {
                SetValueWithType(Convert.ToBoolean(value), typeof(bool));
            }

            if (so.ObjectType == typeof(int))
            {
                SetValueWithType(Convert.ToInt32(value), typeof(int));
            }

            if (so.ObjectType == typeof(float))
            {
                SetValueWithType(Convert.ToSingle(value), typeof(float));
            }

            if (so.ObjectType == typeof(UnityEngine.Vector3))
            {
                // "1, 2.5, 3" splits into three trimmed parts and sets Vector3(1, 2.5, 3). Fewer
                // than three parts throws IndexOutOfRangeException before the try, and extra parts
                // are ignored.
                string[] values = value.Split(',');

                string sX = values[0].Trim();
                string sY = values[1].Trim();
                string sZ = values[2].Trim();

                try
                {
                    float X = Convert.ToSingle(sX);
                    float Y = Convert.ToSingle(sY);
                    float Z = Convert.ToSingle(sZ);

                    SetValueWithType(new UnityEngine.Vector3(X, Y, Z), typeof(UnityEngine.Vector3));
                }
                catch (Exception e)
                {
                    // A part that fails to parse only logs the stack trace; the member keeps its
                    // old value.
                    UnityEngine.Debug.Log(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// These overloads skip parsing, but still write nothing unless ObjectType is exactly the
        /// matching type.
        /// </summary>
        public void SetValue(bool value)
        {
            SetValueWithType(value, typeof(bool));
        }

        public void SetValue(float value)
        {
            SetValueWithType(value, typeof(float));
        }

        public void SetValue(int value)
        {
            SetValueWithType(value, typeof(int));
        }

        public void SetValue(UnityEngine.Vector3 value)
        {
            SetValueWithType(value, typeof(UnityEngine.Vector3));
        }

        private void SetValueWithType(object o, System.Type t)
        {
            ScriptObject so = ScriptEngine.GetInstace().GetScriptObject(ID);

            // A type mismatch is a silent no-op. Unlike Value, there is no null check on
            // MemberInfoData, so a null member throws at mi.MemberType.
            if (so.ObjectType == t)
            {
                MemberInfo mi = (MemberInfo)so.MemberInfoData;

                if (mi.MemberType == MemberTypes.Field)
                {
                    FieldInfo fiCol = (FieldInfo)so.MemberInfoData;

                    // Each branch casts o back to t; any t other than these four writes nothing,
                    // though the callers in this class pass only these four.
                    if (typeof(bool) == t)
                    {
                        fiCol.SetValue(so.OriginalObject, (bool)o);
                    }
                    else if (typeof(float) == t)
                    {
                        fiCol.SetValue(so.OriginalObject, (float)o);
                    }
                    else if (typeof(int) == t)
                    {
                        fiCol.SetValue(so.OriginalObject, (int)o);
                    }
                    else if (typeof(UnityEngine.Vector3) == t)
                    {
                        fiCol.SetValue(so.OriginalObject, (UnityEngine.Vector3)o);
                    }
                }
                else if (mi.MemberType == MemberTypes.Property)
                {
                    PropertyInfo piCol = (PropertyInfo)so.MemberInfoData;

                    if (typeof(bool) == t)
                    {                       
                        // The null index argument fits a non-indexed property; a property without
                        // a setter makes SetValue throw.
                        piCol.SetValue(so.OriginalObject, (bool)o, null);
                    }
                    else if (typeof(float) == t)
                    {
                        piCol.SetValue(so.OriginalObject, (float)o, null);
                    }
                    else if (typeof(int) == t)
                    {
                        piCol.SetValue(so.OriginalObject, (int)o, null);
                    }
                    else if (typeof(UnityEngine.Vector3) == t)
                    {
                        piCol.SetValue(so.OriginalObject, (UnityEngine.Vector3)o, null);
                    }
                }
            }
        }
    }
}
