/*
 * Wraps a reflected field or property (MemberInfoData), the object it belongs to (OriginalObject)
 * and a type, under a fresh random Guid per instance. ScriptObjectReference casts MemberInfoData
 * to MemberInfo to read or write OriginalObject, and compares ObjectType to choose a conversion.
 */
using System;
using UnityEngine;

namespace LUAScriptEngine
{
    public class ScriptObject
    {
        private System.Guid m_guid;
        /// <summary>
        /// Set only by the constructor, unlike the Guid, which can be reassigned.
        /// </summary>
        private System.Type m_type;

        public ScriptObject(object memberInfo, object originalObject, System.Type t)
        {
            m_guid = System.Guid.NewGuid();

            MemberInfoData = memberInfo;
            OriginalObject = originalObject;
            m_type = t;
        }

        public Guid GuidObject
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        public System.Object MemberInfoData { get; set; }

        public System.Object OriginalObject { get; set; }

        public System.Type ObjectType
        {
            get { return m_type; }
        }
    }
}
