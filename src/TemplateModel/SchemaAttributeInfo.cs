/*
 * Adapts an XmlSchemaAttribute to the item-info shape the template model reads, turning its use
 * into occurrence bounds. Required gives 1..1, optional or unspecified gives 0..1, and prohibited
 * gives 0..0. Type data comes from the attribute's post-compilation AttributeSchemaType, which is
 * handed to the base wrapped in a SchemaTypeInfo.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;

namespace Lorvivo.XmlDataEntry.TemplateModel
{
    ///<summary>
    /// Wraps information about schema attributes with model names
    /// rather than relying on the original element below.
    ///</summary>
    public class SchemaAttributeInfo : SchemaItemInfoBase
    {
        private readonly XmlSchemaAttribute _attribute;

        public SchemaAttributeInfo(XmlSchemaAttribute attribute) : base(new SchemaTypeInfo(attribute.AttributeSchemaType, null))
        {
            _attribute = attribute;
        }

        public override string Name
        {
            get { return _attribute.Name; }
        }

        public override decimal MinOccurs
        {
            get
            {
                // Only Required makes the attribute mandatory; None means the schema gave no use,
                // which XML Schema treats as optional.
                switch (_attribute.Use)
                {
                    case XmlSchemaUse.None:
                        return 0;
                    case XmlSchemaUse.Optional:
                        return 0;
                    case XmlSchemaUse.Prohibited:
                        return 0;
                    case XmlSchemaUse.Required:
                        return 1;
                    default:
                        // Reached only for a value outside the four XmlSchemaUse members.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override decimal MaxOccurs
        {
            get 
            { 
                switch (_attribute.Use)
                {
                    case XmlSchemaUse.None:
                        return 1;
                    case XmlSchemaUse.Optional:
                        return 1;
                    case XmlSchemaUse.Prohibited:
                        // Prohibited is the only use that allows no occurrence at all.
                        return 0;
                    case XmlSchemaUse.Required:
                        return 1;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override string DefaultValue
        {
            get { return _attribute.DefaultValue;}
        }

        public override XmlTypeCode TypeCode
        {
            get { return _attribute.AttributeSchemaType.TypeCode; }
        }

        public override IList<XmlSchemaUnique> UniqueConstraints
        {
            // Attributes carry no unique constraints of their own, so the shared empty list from
            // the base is returned.
            get { return EmptyConstraints; }
        }

        public XmlSchemaUse Use
        {
            get { return _attribute.Use; }
        }
    }
}
