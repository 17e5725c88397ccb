/*
 * Provides static LINQ to XML helpers that read and write the value or an attribute of the first
 * element in a sequence, build attributes, and strip namespace declarations from elements.
 * CreateNamespaceAttribute tags each declaration it builds with its XNamespace as an annotation,
 * and RemoveNamespaceAttributes acts only on declarations that carry that annotation. For each
 * such declaration it either drops it as redundant with an in-scope prefix or an already collected
 * declaration, keeps it when the prefix is bound to a different namespace, or moves it into the
 * caller's attributes list. RemoveNamespaceAttributesClosure holds the three lookup arguments so
 * that the same removal can be applied element by element.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BXCMSSCHEDULER.My
{
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class InternalXmlHelper
    {
        /// <summary>
        /// The private constructor means the class is used only through its static members.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private InternalXmlHelper()
        {
        }

        /// <summary>
        /// Returns the value of the first element only, or null when the sequence is empty.
        /// </summary>
        public static string get_Value(IEnumerable<XElement> source)
        {
            foreach (XElement elem in source)
            {
                return elem.Value;
            }
            return null;
        }

        /// <summary>
        /// Writes only the first element; an empty sequence is left untouched.
        /// </summary>
        public static void set_Value(IEnumerable<XElement> source, string value)
        {
            foreach (XElement elem in source)
            {
                elem.Value = value;
                break;
            }
        }

        /// <summary>
        /// The string cast yields null when the first element lacks the attribute; an empty
        /// sequence also gives null.
        /// </summary>
        public static string get_AttributeValue(IEnumerable<XElement> source, XName name)
        {
            foreach (XElement elem in source)
            {
                return (string)(elem.Attribute(name));
            }
            return null;
        }

        /// <summary>
        /// Only the first element is changed, and passing a null value removes the attribute from
        /// it.
        /// </summary>
        public static void set_AttributeValue(IEnumerable<XElement> source, XName name, string value)
        {
            foreach (XElement elem in source)
            {
                elem.SetAttributeValue(name, value);
                break;
            }
        }

        public static string get_AttributeValue(XElement source, XName name)
        {
            return (string)(source.Attribute(name));
        }

        public static void set_AttributeValue(XElement source, XName name, string value)
        {
            source.SetAttributeValue(name, value);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static XAttribute CreateAttribute(XName name, object value)
        {
            // Returning null lets callers pass optional attributes straight into element
            // constructors, which skip null content.
            if (value == null)
            {
                return null;
            }
            return new XAttribute(name, System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(value));
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static XAttribute CreateNamespaceAttribute(XName name, XNamespace ns)
        {
            // The annotation marks the attribute as built here; RemoveNamespaceAttributes ignores
            // declarations without it.
            var temp = new XAttribute(name, ns.NamespaceName);
            temp.AddAnnotation(ns);
            return temp;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static object RemoveNamespaceAttributes(string[] inScopePrefixes, XNamespace[] inScopeNs, List<XAttribute> attributes, object obj)
        {
            // Null, and values that are neither an element nor an enumerable, are returned
            // unchanged.
            if (obj != null)
            {
                var objAsXElement = obj as XElement;
                if (objAsXElement != null)
                    return RemoveNamespaceAttributes(inScopePrefixes, inScopeNs, attributes, objAsXElement);
                var objAsEnumerable = obj as System.Collections.IEnumerable;
                if (objAsEnumerable != null)
                    return RemoveNamespaceAttributes(inScopePrefixes, inScopeNs, attributes, objAsEnumerable);
            }
            return obj;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static XElement RemoveNamespaceAttributes(string[] inScopePrefixes, XNamespace[] inScopeNs, List<XAttribute> attributes, XElement e)
        {
            if (e != null)
            {
                // Example: with in-scope prefix a bound to X, an annotated xmlns:a for X is
                // removed, xmlns:a for Y stays, and xmlns:b for Z is removed and added to
                // attributes.
                var curAttr = e.FirstAttribute;

                //process @xmlns attributes
                while (curAttr != null)
                {
                    // The next attribute is read before the current one may be removed, because
                    // removal detaches it from the chain.
                    var nextAttr = curAttr.NextAttribute;
                    if (curAttr.IsNamespaceDeclaration)
                    {
                        var ns = curAttr.Annotation<XNamespace>();
                        var name = curAttr.Name.LocalName;
                        // Namespace declarations without the annotation are never touched.
                        if ((ns != null))
                        {
                            if ((inScopePrefixes != null) && (inScopeNs != null))
                            {
                                // inScopePrefixes and inScopeNs are read as parallel arrays, so
                                // inScopeNs must be at least as long as inScopePrefixes.
                                for (int i = 0; i < inScopePrefixes.Length; ++i)
                                {
                                    string prefix = inScopePrefixes[i];
                                    XNamespace ns2 = inScopeNs[i];
                                    // On a prefix match, the same namespace makes the declaration
                                    // redundant and removes it, while a different namespace leaves
                                    // it on the element; either way curAttr becomes null and no
                                    // further checks run.
                                    if (name.Equals(prefix))
                                    {
                                        if (ns == ns2)
                                        {
                                            curAttr.Remove();
                                        }
                                        curAttr = null;
                                        break;
                                    }
                                }
                            }
                            if (curAttr != null)
                            {
                                if (attributes != null)
                                {
                                    // Next, the declaration is compared with those already moved
                                    // into attributes, so a later element repeating xmlns:b for
                                    // the same namespace is simply dropped.
                                    for (int i = 0; i < attributes.Count; ++i)
                                    {
                                        var attr = attributes[i];
                                        var attrName = attr.Name.LocalName;
                                        var attrNs = attr.Annotation<XNamespace>();
                                        if (attrNs != null)
                                        {
                                            if (name.Equals(attrName))
                                            {
                                                if (ns == attrNs)
                                                {
                                                    curAttr.Remove();
                                                }
                                                curAttr = null;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // An unmatched declaration is moved into attributes, which must be
                                // non-null whenever a declaration reaches this point.
                                if (curAttr != null)
                                {
                                    curAttr.Remove();
                                    attributes.Add(curAttr); // decl will get removed and added to top
                                }
                            }
                        }
                    }
                    curAttr = nextAttr;
                }
            }
            return e;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        sealed class RemoveNamespaceAttributesClosure
        {
            /// <summary>
            /// These fields are set once by the constructor and passed unchanged to every call.
            /// </summary>
            readonly string[] m_inScopePrefixes;
            readonly XNamespace[] m_inScopeNs;
            readonly List<XAttribute> m_attributes;

            [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
            internal RemoveNamespaceAttributesClosure(string[] inScopePrefixes, XNamespace[] inScopeNs, List<XAttribute> attributes)
            {
                m_inScopePrefixes = inScopePrefixes;
                m_inScopeNs = inScopeNs;
                m_attributes = attributes;
            }
            [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
            internal XElement ProcessXElement(XElement elem)
            {
                // This is the element overload applied with the stored arguments.
                return InternalXmlHelper.RemoveNamespaceAttributes(m_inScopePrefixes, m_inScopeNs, m_attributes, elem);
            }

            [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
            internal object ProcessObject(object obj)
            {
                // Unlike the static object overload, this method processes only elements;
                // enumerables and other values pass through unchanged.
                var objAsXElement = obj as XElement;
                if (objAsXElement != null)
                    return InternalXmlHelper.RemoveNamespaceAttributes(m_inScopePrefixes, m_inScopeNs, m_attributes, objAsXElement);
                return obj;
            }
        }
    }
}
