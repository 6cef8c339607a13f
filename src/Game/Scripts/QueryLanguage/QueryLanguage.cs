/*
 * Turns a text query into a flat list of path items and a get or put action. Text before '='
 * becomes a game object name, bracketed component names and dotted property names, each item
 * storing the index of the item before it; text after a single '=' becomes a value item and makes
 * the query a put.
 */
using System;
using System.Collections.Generic;

namespace MFQueryLanguage
{
	/// <summary>
	/// This static class contains methods to parse query expressions for accessing composite C# fields.
	/// </summary>
	static class QueryLanguage 
	{
		public static Query CreateExpression(string exp)
		{
			List<PathItem> pis = new List<PathItem>();

			string exp2 = exp;

			string[] splits = exp2.Split('=');
			exp2 = splits[0].Trim();

			int index;

			// Parse the game object instance identifier

			index = exp2.IndexOf("[");
			if (index < 0) index = exp2.IndexOf(".");

            // The list is still empty here, so the game object item's parent index is -1.
            PathItem piGameObjectIdentifier = new PathItem(exp2.Substring(0, index).Trim(), pis.Count-1, PathItemType.GameObject);
			pis.Add( piGameObjectIdentifier );
			exp2 = exp2.Substring(index);

			// Parse components/properties

			while (true)
			{
				int component_start	= exp2.IndexOf('[');
				int property_start	= exp2.IndexOf('.');

				// Whichever of '[' or '.' comes first decides the next item; "[Health].value"
				// yields component Health, leaving ".value".
				if (component_start != -1 && (component_start < property_start || property_start == -1))
				{
					PathItem pi = new PathItem(exp2.Substring(1, exp2.IndexOf(']') - 1), pis.Count-1, PathItemType.Component);
					pis.Add( pi );

					exp2 = exp2.Substring(exp2.IndexOf(']')+1);
				}
				else if (property_start < component_start && property_start != -1)
				{
					PathItem pi = new PathItem(exp2.Substring(1, exp2.IndexOf('[')-1), pis.Count-1, PathItemType.Property);
					pis.Add( pi );

					exp2 = exp2.Substring(exp2.IndexOf('['));
				}
				else
				{
					// No '[' comes before a '.', so the rest splits on dots and empty pieces are
					// dropped.
					string[] properties = exp2.Split('.');
					for (int i=0;i<properties.Length;i++)
					{
						if (properties[i].Trim() != String.Empty)
						{
							PathItem pi = new PathItem(properties[i], pis.Count-1, PathItemType.Property);
							pis.Add( pi );
						}
					}
					break;
				}
			}
			
			// Parse the value, if any

			if (splits.Length == 2)
			{
				// Only exactly one '=' gives a put; with more, the query stays a get.
				string s = splits[1].Trim();
                PathItem pi = new PathItem(s, -1, PathItemType.Value);
				pis.Add( pi );

				return new Query (pis, QueryAction.Put);
			}

			return new Query (pis, QueryAction.Get);
		}
	}
}
