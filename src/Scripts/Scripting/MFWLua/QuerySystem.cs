using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MFQueryLanguage
{
    /// <summary>
    /// Holds data for a query path item
    /// </summary>
    public struct PathItem
    {
        private string m_name;
        private int m_parent;
        private PathItemType m_type;

        public PathItem(string name, int parent, PathItemType type)
        {
            m_name = name;
            m_parent = parent;
            m_type = type;
        }

        /// <summary>
        /// Gets or sets the value of this query item.
        /// </summary>
        public string Value
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int Parent
        {
            get { return m_parent; }
            set { m_parent = value;  }
        }

        public PathItemType ItemType
        {
            get { return m_type; }
            set { m_type = value; }
        }
    }

    /// <summary>
    /// Represents a query path as a single object which contains a list of PathItems and an action.
    /// </summary>
    public struct Query
    {
        private List<PathItem> m_path;
        private QueryAction m_action;

        public Query(List<PathItem> path, QueryAction action)
        {
            m_path = path;
            m_action = action;
        }

        /// <summary>
        /// Gets the query path.
        /// </summary>
        public List<PathItem> Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Gets the query action.
        /// </summary>
        public QueryAction Action
        {
            get { return m_action; }
        }
    }
}
