/*
 * Serves as the top item of a template model: it stands for the root schema element, keeps the
 * schema set, and maps each schema item to the template item class for its value. CreateItem picks
 * that class from enumeration facets, a special two-member union or the type-code table, and falls
 * back to a plain base item. After the item tree is built, ResolveConstraints walks it once. It
 * turns each single-field unique constraint into a UniqueConstraint over the items its selector
 * and field reach, registers it for GetConstraint and attaches it to every target item.
 * UniqueConstraint holds the scope item, the name and the target list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Xml.Schema;
using Lorvivo.XmlDataEntry.Framework.Exceptions;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    public class TemplateModelDocument : TemplateModelItemBase, ITemplateModelDocument
    {
        private readonly XmlSchemaSet _xmlSchemaSet;
        /// <summary>
        /// Filled only by ResolveConstraints and searched by name in GetConstraint.
        /// </summary>
        private readonly List<UniqueConstraint> _uniqueConstraints = new List<UniqueConstraint>();

        /// <summary>
        /// Codes mapped to a class get that class, created with the parent, the info and the
        /// emptyUnion flag. Codes mapped to null make CreateItem throw unless an item was already
        /// chosen or the code is AnyAtomicType or None, and a code absent from the table raises
        /// ArgumentOutOfRangeException. Several codes share a class: String, NormalizedString and
        /// Language give a text item, and Integer, NonNegativeInteger and PositiveInteger give an
        /// integer item.
        /// </summary>
        static private Dictionary<XmlTypeCode, Type> _codeModelMap = new Dictionary<XmlTypeCode, Type>
        {
            {XmlTypeCode.None, null},                // Not a real XML Schema base type.
            {XmlTypeCode.Item, null},                // Not a real XML Schema base type.
            {XmlTypeCode.Node, null},                // Not a real XML Schema base type.
            {XmlTypeCode.Document, null},            // Not a real XML Schema base type.
            {XmlTypeCode.Element, null},             // Not a real XML Schema base type.
            {XmlTypeCode.Attribute, null},           // Not a real XML Schema base type.
            {XmlTypeCode.Namespace, null},           // Not a real XML Schema base type.
            {XmlTypeCode.ProcessingInstruction, null}, // Not a real XML Schema base type.
            {XmlTypeCode.Comment, null},             // Not a real XML Schema base type.
            {XmlTypeCode.Text, null},                // Not a real XML Schema base type.
            {XmlTypeCode.UntypedAtomic, null},        // Not a real XML Schema base type.
            {XmlTypeCode.AnyAtomicType, null},       // http://www.w3.org/2001/XMLSchema:anyAtomicType - Not a real XML Schema type.
            {XmlTypeCode.String, typeof(TextTemplateModelItem)},            // http://www.w3.org/2001/XMLSchema:string
            {XmlTypeCode.Boolean, typeof(BooleanTemplateModelItem)},         // http://www.w3.org/2001/XMLSchema:boolean
            {XmlTypeCode.Decimal, typeof(DecimalTemplateModelItem)},         // http://www.w3.org/2001/XMLSchema:decimal
            {XmlTypeCode.Float, null},               // http://www.w3.org/2001/XMLSchema:float
            {XmlTypeCode.Double, null},              // http://www.w3.org/2001/XMLSchema:double
            {XmlTypeCode.Duration, null},            // http://www.w3.org/2001/XMLSchema:duration
            {XmlTypeCode.DateTime, null},            // http://www.w3.org/2001/XMLSchema:dateTime
            {XmlTypeCode.Time, null},                // http://www.w3.org/2001/XMLSchema:time
            {XmlTypeCode.Date, typeof(DateTemplateModelItem)},            // http://www.w3.org/2001/XMLSchema:date
            {XmlTypeCode.GYearMonth, null},          // http://www.w3.org/2001/XMLSchema:gYearMonth
            {XmlTypeCode.GYear, null},               // http://www.w3.org/2001/XMLSchema:gYear
            {XmlTypeCode.GMonthDay, null},           // http://www.w3.org/2001/XMLSchema:gMonthDay
            {XmlTypeCode.GDay, null},                // http://www.w3.org/2001/XMLSchema:gDay
            {XmlTypeCode.GMonth, null},              // http://www.w3.org/2001/XMLSchema:gMonth
            {XmlTypeCode.HexBinary, null},           // http://www.w3.org/2001/XMLSchema:hexBinary
            {XmlTypeCode.Base64Binary, null},        // http://www.w3.org/2001/XMLSchema:base64Binary
            {XmlTypeCode.AnyUri, null},              // http://www.w3.org/2001/XMLSchema:anyUri
            {XmlTypeCode.QName, null},               // http://www.w3.org/2001/XMLSchema:QName
            {XmlTypeCode.Notation, null},            // http://www.w3.org/2001/XMLSchema:NOTATION
            {XmlTypeCode.NormalizedString, typeof(TextTemplateModelItem)},  // http://www.w3.org/2001/XMLSchema:normalizedString
            {XmlTypeCode.Token, null},               // http://www.w3.org/2001/XMLSchema:token
            {XmlTypeCode.Language, typeof(TextTemplateModelItem)},         // http://www.w3.org/2001/XMLSchema:language
            {XmlTypeCode.NmToken, null},             // http://www.w3.org/2001/XMLSchema:NMTOKEN
            {XmlTypeCode.Name, null},                // http://www.w3.org/2001/XMLSchema:Name
            {XmlTypeCode.NCName, null},              // http://www.w3.org/2001/XMLSchema:NCName
            {XmlTypeCode.Id, null},                  // http://www.w3.org/2001/XMLSchema:ID
            {XmlTypeCode.Idref, null},               // http://www.w3.org/2001/XMLSchema:IDREF
            {XmlTypeCode.Entity, null},              // http://www.w3.org/2001/XMLSchema:ENTITY
            {XmlTypeCode.Integer, typeof(IntegerTemplateModelItem)},         // http://www.w3.org/2001/XMLSchema:integer
            {XmlTypeCode.NonPositiveInteger, null},   // http://www.w3.org/2001/XMLSchema:nonPositiveInteger
            {XmlTypeCode.NegativeInteger, null},      // http://www.w3.org/2001/XMLSchema:negativeInteger
            {XmlTypeCode.Long, null},                // http://www.w3.org/2001/XMLSchema:long
            {XmlTypeCode.Int, null},                 // http://www.w3.org/2001/XMLSchema:int
            {XmlTypeCode.Short, null},               // http://www.w3.org/2001/XMLSchema:short
            {XmlTypeCode.Byte, null},                // http://www.w3.org/2001/XMLSchema:byte
            {XmlTypeCode.NonNegativeInteger, typeof(IntegerTemplateModelItem)},  // http://www.w3.org/2001/XMLSchema:nonNegativeInteger
            {XmlTypeCode.UnsignedLong, null},        // http://www.w3.org/2001/XMLSchema:unsignedLong
            {XmlTypeCode.UnsignedInt, null},         // http://www.w3.org/2001/XMLSchema:unsignedInt
            {XmlTypeCode.UnsignedShort, null},       // http://www.w3.org/2001/XMLSchema:unsignedShort
            {XmlTypeCode.UnsignedByte, null},        // http://www.w3.org/2001/XMLSchema:unsignedByte
            {XmlTypeCode.PositiveInteger, typeof(IntegerTemplateModelItem)},     // http://www.w3.org/2001/XMLSchema:positiveInteger
            {XmlTypeCode.YearMonthDuration, null},   // http://www.w3.org/2001/XMLSchema:yearMonthDuration
            {XmlTypeCode.DayTimeDuration, null}      // http://www.w3.org/2001/XMLSchema:dayTimeDuration
        };

        /// <summary>
        /// Built with no parent; its child items are added afterwards by the builder.
        /// </summary>
        public TemplateModelDocument(SchemaElementInfo element, XmlSchemaSet xmlSchemaSet)
            : base(null, element, false)
        {
            _xmlSchemaSet = xmlSchemaSet;
        }

        public XmlSchemaSet SchemaSet { get { return _xmlSchemaSet; } }

        /// <summary>
        /// Linear search: with duplicate names the first one registered wins, and an unknown name
        /// gives null.
        /// </summary>
        public UniqueConstraint GetConstraint(string name)
        {
            UniqueConstraint requestedItem = null;

            foreach (UniqueConstraint item in _uniqueConstraints)
            {
                if (item.Name == name)
                {
                    requestedItem = item;
                    break;
                }
            }

            return requestedItem;
        }

        /// <summary>
        /// Must run after the item tree is complete, since selectors are resolved against existing
        /// items. Calling it again registers and attaches the same constraints a second time.
        /// </summary>
        public void ResolveConstraints()
        {
            ResolveConstraints(this);
        }

        /// <summary>
        /// Constraints are read only on items with children, and only those with exactly one XPath
        /// field are used. Each one is resolved with selector and field paths relative to the item,
        /// recorded with that item as its scope, and attached to each target. An exception inside
        /// the try skips the rest of that constraint, and the walk then recurses into every child
        /// item whether or not this one had children.
        /// </summary>
        private void ResolveConstraints(ITemplateModelItem templateModelItem)
        {
            if (templateModelItem.HasChildren)
            {
                foreach (XmlSchemaUnique constraint in templateModelItem.UniqueConstraints)
                {
                    if (constraint.Fields.Count == 1)
                    {
                        XmlSchemaXPath field = constraint.Fields[0] as XmlSchemaXPath;
                        if (field != null)
                        {
                            try
                            {
                                IList<ITemplateModelItem> constraintTargets = TemplateModelNavigator.ResolveConstraint(templateModelItem, constraint.Selector.XPath, field.XPath);
                                UniqueConstraint uniqueConstraint = new UniqueConstraint(templateModelItem, constraint.Name, constraintTargets);
                                _uniqueConstraints.Add(uniqueConstraint);

                                foreach (ITemplateModelItem item in constraintTargets)
                                {
                                    item.AddConstraint(uniqueConstraint);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            foreach (ITemplateModelItem item in templateModelItem.Items)
            {
                ResolveConstraints(item);
            }
        }

        static public ITemplateModelItem CreateItem(ITemplateModelItem parent, ISchemaItemInfo info)
        {
            ITemplateModelItem item = null;
            
            // First see if we have a list and if so process as such
            if (info.GetFacets(typeof(XmlSchemaEnumerationFacet)).Count > 0)
            {
                // Enumeration facets take priority over the type code, so an enumerated integer
                // still becomes an enumeration item.
                item = new EnumerationTemplateModelItem(parent, info, false);
            }
            else
            {
                // emptyUnion is passed to the mapped class's constructor and becomes true only in
                // the two-member union case below.
                bool emptyUnion = false;
                XmlTypeCode code = info.TypeCode;

                // Check for empty string union with something else (what?)
                if (code == XmlTypeCode.AnyAtomicType)
                {
                    // For Q-Types we have a union with AnyAtomicType, EnumerationFacet(0) and the other to do.
                    if (info.UnionMembers.Count == 2)
                    {
                        SchemaTypeInfo emptyStringMember = null;
                        SchemaTypeInfo theOtherMember = null;
                        // The member with enumeration facets is stored as theOtherMember and the
                        // one without as emptyStringMember. If both members are of the same kind,
                        // the later overwrites the earlier and the other variable stays null, so
                        // the case is not taken.
                        foreach (SchemaTypeInfo memberInfo in info.UnionMembers)
                        {
                            if (memberInfo.GetFacets(typeof(XmlSchemaEnumerationFacet)).Count > 0)
                            {
                                theOtherMember = memberInfo;
                                continue;
                            }
                            emptyStringMember = memberInfo;
                        }
                        if ((theOtherMember != null) && (emptyStringMember != null))
                        {
                            ReadOnlyCollection<SchemaEnumerationItem> items = theOtherMember.GetEnumerationItems();
                            // The enumerated member must list exactly one value, whose string form
                            // is empty; the code then switches to the other member's type.
                            // Example: a union of xs:decimal and a string type enumerating only an
                            // empty value turns AnyAtomicType into Decimal, giving a
                            // DecimalTemplateModelItem with emptyUnion true.
                            if ((items.Count == 1) && (string.IsNullOrEmpty(Convert.ToString(items[0].Value))))
                            {
                                emptyUnion = true;
                                code = emptyStringMember.TypeCode;
                            }
                        }
                    }

                    // If we don't have the special case of union with empty string cover that.
                    if (emptyUnion == false)
                    {
                        // Any other union becomes a text item; the table maps AnyAtomicType to
                        // null, so the lookup below leaves this item in place.
                        item= new TextTemplateModelItem(parent, info, false);
                    }
                }

                // Otherwise look the code up in the known mapping
                Type templateModelClassType;
                if (_codeModelMap.TryGetValue(code, out templateModelClassType))
                {
                    if (templateModelClassType != null)
                    {
                        // Activator needs a constructor on the mapped class that accepts the
                        // parent, the info and the bool, in that order.
                        item = (ITemplateModelItem)Activator.CreateInstance(templateModelClassType, new object[] { parent, info, emptyUnion });
                    }
                    else
                    {
                        // Example: an element of type xs:double has code Double, which maps to
                        // null, so CoverageException names Double; a code of None falls through to
                        // the base item instead.
                        if ((item == null)&&(code != XmlTypeCode.AnyAtomicType)&&(code != XmlTypeCode.None))
                        {
                            throw new CoverageException(string.Format("TemplateModelDocument.CreateItem(): {0}", code));
                        }
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            if (item == null)
            {
                // Reached only when the final code is None, including a two-member union whose
                // non-enumerated member has that code.
                item = new TemplateModelItemBase(parent, info, false);
            }
            return item;
        }
    }

    /// <summary>
    /// One resolved unique constraint: the item it was declared on, its schema name and the items
    /// whose values it covers. The constructor copies the given targets into its own list, so later
    /// changes to the source do not reach it, but Items hands out that list itself.
    /// </summary>
    public class UniqueConstraint
    {
        private readonly ITemplateModelItem _scope;
        private readonly string _name;
        private readonly List<ITemplateModelItem> _items;

        public UniqueConstraint(ITemplateModelItem scope, string name, IEnumerable<ITemplateModelItem> items)
        {
            _scope = scope;
            _name = name;
            _items = new List<ITemplateModelItem>(items);
        }

        public string Name { get { return _name; } }
        public ITemplateModelItem Scope { get { return _scope; } }
        public List<ITemplateModelItem> Items { get { return _items; } }
    }
}
