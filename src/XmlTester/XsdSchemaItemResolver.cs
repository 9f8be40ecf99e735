/*
 * Lists the schema particles, elements and attributes, that can appear inside an element. It walks
 * the element's compiled complex type through sequences, choices, all groups, group references,
 * attribute groups, wildcards and base types. Results accumulate in a caller's list, and
 * ContainedSchemaNeed chooses whether attributes, direct children, or, with allElements, every
 * element reachable below are collected. Lists of visited group, group reference and base type
 * names stop repeated or cyclic definitions from being walked again; InitRecursionTracker resets
 * them. The element, attribute, pointer and substitution tables come from the editor's main form
 * or from the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Schema;

namespace XmlTester
{
    public class XsdSchemaItemResolver
    {
        /// <summary>
        /// These are the schemas searched when resolving attribute group references.
        /// GetExpectedSchemaObjectsForElement replaces them with the schemas of the element's own
        /// namespace.
        /// </summary>
        private ICollection localSchema;
        /// <summary>
        /// Maps a head element's qualified name to the elements that can substitute for it. When
        /// null, no substitutes are added.
        /// </summary>
        private Dictionary<XmlQualifiedName, List<XmlSchemaElement>> subGroupList;
        /// <summary>
        /// The global element pool that element wildcards draw from; entries are cast to
        /// XmlSchemaElement there.
        /// </summary>
        private List<XmlSchemaObject> allElements;
        private List<XmlSchemaAttribute> allAttributes;

        public List<XmlSchemaObject> AllElements
        {
            get { return allElements; }
        }

        /// <summary>
        /// Maps a string key to an index into allElements.
        /// </summary>
        private Dictionary<string, int> allElementPointers;

        public Dictionary<string, int> AllElementPointers
        {
            get { return allElementPointers; }
            set { allElementPointers = value; }
        }

        /// <summary>
        /// Returns null for an unknown key, and also when the indexed entry is not an
        /// XmlSchemaElement, since the as cast yields null.
        /// </summary>
        public XmlSchemaElement GetSchemaElementFromKey(string key)
        {
            XmlSchemaElement returnElement = null;

            if (allElementPointers.ContainsKey(key))
            {
                returnElement = allElements[allElementPointers[key]] as XmlSchemaElement;
            }

            return returnElement;
        }
        private XmlSchemaSet xmlSchemaSet;

        public XmlSchemaSet XmlSchemaSet
        {
            get
            {
                return xmlSchemaSet;
            }
        }

        /// <summary>
        /// Leaves the tables, the schema set and the recursion lists null, so this instance holds
        /// no data for a walk.
        /// </summary>
        public XsdSchemaItemResolver()
        {
            localSchema = null;
            subGroupList = null;
        }

        /// <summary>
        /// The editor fills the four tables through out parameters and returns the schema set. This
        /// is the only constructor that sets xmlSchemaSet, which GetExpectedSchemaObjectsForElement
        /// reads.
        /// </summary>
        public XsdSchemaItemResolver(XmlEditor inXmlEditor)
        {
            xmlSchemaSet = inXmlEditor.GetXmlSchemaSetFromMainForm(out subGroupList,out allElements,out allElementPointers,out allAttributes);
            groupNames = new List<string>();
            groupRefNames = new List<string>();
        }

        /// <summary>
        /// Wraps caller-supplied tables. xmlSchemaSet stays null, and
        /// GetExpectedSchemaObjectsForElement dereferences it, while the direct walk methods rely
        /// on localSchema from the argument instead.
        /// </summary>
        public XsdSchemaItemResolver(
            ICollection inSchemaCollection, 
            Dictionary<XmlQualifiedName, List<XmlSchemaElement>> inGroupList, 
            List<XmlSchemaObject> inElements,
            Dictionary<string, int> inElPointers,
            List<XmlSchemaAttribute> inAtts)
        {
            localSchema = inSchemaCollection;
            subGroupList = inGroupList;
            allElements = inElements;
            allElementPointers = inElPointers;
            allAttributes = inAtts;
            groupNames = new List<string>();
            groupRefNames = new List<string>();
        }

        /// <summary>
        /// The value that the ##targetNamespace and ##other wildcard tokens compare against. It is
        /// set from the queried element's namespace.
        /// </summary>
        private string targetNamespace;

        public string TargetNamespace
        {
            get { return targetNamespace; }
            set { targetNamespace = value; }
        }

        /// <summary>
        /// Scopes localSchema to the element's namespace before the walk, so attribute group
        /// references resolve only against that namespace's schemas. The recursion lists are not
        /// reset here, so groups seen in an earlier walk on this instance are skipped unless
        /// InitRecursionTracker runs first.
        /// </summary>
        public List<XmlSchemaObject> GetExpectedSchemaObjectsForElement(XmlSchemaElement xmlElement,XmlEditor.ContainedSchemaNeed schemaNeed)
        {
            targetNamespace = xmlElement.QualifiedName.Namespace;
            localSchema = xmlSchemaSet.Schemas(targetNamespace);
            List<XmlSchemaObject> xseList = new List<XmlSchemaObject>();
            GetContainedElements(xmlElement, xseList, schemaNeed);
            return xseList;
        }


        /// <summary>
        /// Dispatches on the runtime type of cPart and adds matching items to elementList.
        /// Compositors recurse into their items, so one call processes a whole content model. A
        /// null cPart matches no branch and is ignored.
        /// </summary>
        private void processSchemaObject(XmlSchemaObject cPart, List<XmlSchemaObject> elementList, XmlEditor.ContainedSchemaNeed schemaNeed)
        {
            #region Sequence
            if (cPart is XmlSchemaSequence)
            {
                XmlSchemaSequence seq = (XmlSchemaSequence)cPart;
                foreach (XmlSchemaObject partItem in seq.Items)
                {
                    XmlSchemaObject subPart = partItem;
                    processSchemaObject(subPart, elementList, schemaNeed);
                }
            }
            #endregion
            #region XmlSchemaAny
            else if (cPart is XmlSchemaAny)
            {
                if (schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes
                    || schemaNeed == XmlEditor.ContainedSchemaNeed.allElements)
                {
                    return;
                }
                
                XmlSchemaAny xa = cPart as XmlSchemaAny;
                // Namespace holds space-separated tokens. For example, "##targetNamespace urn:x"
                // adds every pool element in targetNamespace, then, through possibleNamespaces,
                // every element whose namespace is exactly "urn:x". ##any adds the whole pool and
                // ends the token loop; tokens handled before it have already added their matches,
                // so an element can appear twice.
                string[] allNamespaces = xa.Namespace.Split(new char[]{' '});
                List<string> possibleNamespaces = new List<string>();
                foreach (string s in allNamespaces)
                {
                    if (s == "##any")
                    {
                        elementList.AddRange(allElements);
                        break;
                    }
                    else if (s == "##targetNamespace")
                    {
                        foreach (XmlSchemaObject ob in allElements)
                        {
                            XmlSchemaObject myOb = ob;
                            XmlSchemaElement sae = myOb as XmlSchemaElement;
                            if (sae.QualifiedName.Namespace == targetNamespace)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else if (s == "##local")
                    {
                        foreach (XmlSchemaObject ob in allElements)
                        {
                            XmlSchemaObject myOb = ob;
                            XmlSchemaElement sae = myOb as XmlSchemaElement;
                            // ##local means no namespace, matched as an empty namespace string.
                            if (sae.QualifiedName.Namespace == string.Empty)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else if (s == "##other")
                    {
                        foreach (XmlSchemaObject ob in allElements)
                        {
                            XmlSchemaObject myOb = ob;
                            XmlSchemaElement sae = myOb as XmlSchemaElement;
                            if (sae.QualifiedName.Namespace != targetNamespace)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else
                    {
                        possibleNamespaces.Add(s);
                    }
                }
                                    
                if (possibleNamespaces.Count > 0)
                {
                    foreach (XmlSchemaObject ob in allElements)
                    {
                        XmlSchemaObject myOb = ob;
                        XmlSchemaElement sae = myOb as XmlSchemaElement;
                        foreach (string s in possibleNamespaces)
                        {
                            if (sae.QualifiedName.Namespace == s)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                }
            }
            #endregion
            #region XmlSchemaAnyAttribute
            else if (cPart is XmlSchemaAnyAttribute)
            {
                // Attribute wildcards are expanded only for childAttributes, so for
                // childElementsAndAttributes they add nothing. The token rules match the element
                // wildcard but draw from allAttributes.
                if (!(schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes))
                {
                    return;
                }

                XmlSchemaAnyAttribute xa = cPart as XmlSchemaAnyAttribute;
                string[] allNamespaces = xa.Namespace.Split(new char[] { ' ' });
                List<string> possibleNamespaces = new List<string>();
                foreach (string s in allNamespaces)
                {
                    if (s == "##any")
                    {
                        foreach (XmlSchemaAttribute ob in allAttributes)
                        {
                            XmlSchemaAttribute myOb = ob;
                            elementList.Add(myOb);
                        }
                        break;
                    }
                    else if (s == "##targetNamespace")
                    {
                        foreach (XmlSchemaAttribute ob in allAttributes)
                        {
                            XmlSchemaAttribute myOb = ob;
                            if (myOb.QualifiedName.Namespace == targetNamespace)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else if (s == "##local")
                    {
                        foreach (XmlSchemaAttribute ob in allAttributes)
                        {
                            XmlSchemaAttribute myOb = ob;
                            if (myOb.QualifiedName.Namespace == string.Empty)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else if (s == "##other")
                    {
                        foreach (XmlSchemaAttribute ob in allAttributes)
                        {
                            XmlSchemaAttribute myOb = ob;
                            if (myOb.QualifiedName.Namespace != targetNamespace)
                            {
                                elementList.Add(myOb);
                            }
                        }
                    }
                    else
                    {
                        possibleNamespaces.Add(s);
                    }
                }

                foreach (XmlSchemaAttribute ob in allAttributes)
                {
                    XmlSchemaAttribute myOb = ob;
                    foreach (string s in possibleNamespaces)
                    {
                        if (myOb.QualifiedName.Namespace == s)
                        {
                            elementList.Add(myOb);
                        }
                    }
                }
            }
            #endregion
            #region Choice
            else if (cPart is XmlSchemaChoice)
            {
                XmlSchemaChoice ch = (XmlSchemaChoice)cPart;
                foreach (XmlSchemaObject partItem in ch.Items)
                {
                    XmlSchemaObject subPart = partItem;
                    // Skips an item that is the choice itself, so a choice listing itself cannot
                    // recurse without end.
                    if (subPart == ch)
                        continue;
                    processSchemaObject(subPart, elementList, schemaNeed);
                }
            }
            #endregion
            #region GroupRef
            else if (cPart is XmlSchemaGroupRef)
            {
                XmlSchemaGroupRef gr = (XmlSchemaGroupRef)cPart;
                // Tracked by local name only, so each referenced group is expanded once per
                // tracker lifetime. This also ends cyclic group references, and two references
                // sharing a local name in different namespaces count as one.
                string grName = gr.RefName.Name;
                if (!groupRefNames.Contains(grName))
                {
                    groupRefNames.Add(grName);
                    processSchemaObject(gr.Particle,elementList,schemaNeed);
                }
            }
            #endregion
            #region Group
            else if (cPart is XmlSchemaGroup)
            {
                XmlSchemaGroup gr = (XmlSchemaGroup)cPart;
                string grName = gr.Name;
                if (!groupNames.Contains(grName))
                {
                    groupNames.Add(grName);
                    processSchemaObject(gr.Particle, elementList, schemaNeed);
                }
            }
            #endregion
            #region All
            else if (cPart is XmlSchemaAll)
            {
                XmlSchemaAll all = (XmlSchemaAll)cPart;
                foreach (XmlSchemaObject partItem in all.Items)
                {
                    XmlSchemaObject subPart = partItem;
                    processSchemaObject(subPart, elementList, schemaNeed);
                }
            }
            #endregion
            #region ComplexType
            else if (cPart is XmlSchemaComplexType)
            {
                // Only the type's own particle is walked here; attributes and base types are
                // handled by GetContainedElementsFromType.
                XmlSchemaComplexType type = (XmlSchemaComplexType)cPart;
                processSchemaObject(type.Particle, elementList, schemaNeed);
            }
            #endregion
            #region SimpleType
            else if (cPart is XmlSchemaSimpleType)
            {
                return;
            }
            #endregion
            #region Element
            else if (cPart is XmlSchemaElement)
            {
                XmlSchemaElement xse = (XmlSchemaElement)cPart;
                // The Contains check stops an already collected element from being walked again.
                // Because the element is added before the allElements descent, recursive element
                // nesting ends.
                if (!elementList.Contains(xse))
                {
                    if (!(schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes))
                    {
                        // Abstract heads are left out of the list, but their substitution group
                        // members from subGroupList are still added.
                        if (!xse.IsAbstract)
                        {
                            elementList.Add(xse);
                        }

                        if (subGroupList != null)
                        {
                            if (subGroupList.ContainsKey(xse.QualifiedName))
                            {
                                List<XmlSchemaElement> subList = subGroupList[xse.QualifiedName];
                                foreach (XmlSchemaElement subElement in subList)
                                {
                                    // Substitutes are added without a Contains check, so one can
                                    // be listed more than once if several heads or paths reach it.
                                    elementList.Add(subElement);
                                }
                            }
                        }
                    }

                    // With allElements, descends into this element's type, so the list grows to
                    // every element reachable below the starting one.
                    if (schemaNeed == XmlEditor.ContainedSchemaNeed.allElements)
                        GetContainedElements(xse, elementList, schemaNeed);
                }
            }
            #endregion
            #region Attribute
            else if (cPart is XmlSchemaAttribute)
            {
                if (schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes
                    || schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes)
                {
                    XmlSchemaAttribute xsa = cPart as XmlSchemaAttribute;
                    // Attributes are added without a duplicate check.
                    elementList.Add(xsa);
                }
            }
            #endregion
            #region XmlSchemaAttributeGroup
            else if (cPart is XmlSchemaAttributeGroup)
            {
                if (schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes
                    || schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes)
                {
                    XmlSchemaAttributeGroup agr = (XmlSchemaAttributeGroup)cPart;
                    foreach (XmlSchemaObject attItem in agr.Attributes)
                    {
                        processSchemaObject(attItem, elementList, schemaNeed);
                    }
                }
            }
            #endregion
            #region XmlSchemaAttributeGroupRef
            else if (cPart is XmlSchemaAttributeGroupRef)
            {
                if (schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes
                    || schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes)
                {
                    // Searches localSchema for the first schema defining the referenced qualified
                    // name. Nothing is added when localSchema is null or no schema defines it.
                    if (localSchema != null)
                    {
                        XmlSchemaAttributeGroupRef agr = (XmlSchemaAttributeGroupRef)cPart;
                        XmlQualifiedName atRef = agr.RefName;
                        foreach (XmlSchema sch in localSchema)
                        {
                            if (sch.AttributeGroups.Contains(atRef))
                            {
                                processSchemaObject(sch.AttributeGroups[atRef], elementList, schemaNeed);
                                break;
                            }
                        }
                    }
               }
            }
            #endregion
        }

        /// <summary>
        /// Collects from a complex type in this order: its own particle, its attributes, then,
        /// unless pruned by content type, its base type and its complex or simple content
        /// derivation. Base types are walked recursively, so an extension chain contributes the
        /// items of every ancestor.
        /// </summary>
        public void GetContainedElementsFromType(XmlSchemaComplexType xsCt, List<XmlSchemaObject> xseList,XmlEditor.ContainedSchemaNeed schemaNeed)
        {
            XmlSchemaContentType xsc = xsCt.ContentType;
            XmlSchemaParticle xsp = xsCt.Particle;
            
            processSchemaObject(xsp, xseList, schemaNeed);

            if ((schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes
                    || schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes)
                && xsCt.Attributes != null)
            {
                foreach (XmlSchemaObject attributeXso in xsCt.Attributes)
                {
                    XmlSchemaObject attObject = attributeXso;
                    processSchemaObject(attObject, xseList, schemaNeed);
                }
            }
            // For element-only needs, types with empty or text-only content stop here since they
            // hold no child elements. Attribute needs continue, so inherited attributes are still
            // found.
            if (schemaNeed != XmlEditor.ContainedSchemaNeed.childElementsAndAttributes
                && schemaNeed != XmlEditor.ContainedSchemaNeed.childAttributes
                && (xsc == XmlSchemaContentType.Empty
                || xsc == XmlSchemaContentType.TextOnly))
                return;

            XmlSchemaContentModel cm = xsCt.ContentModel;
            if (cm is XmlSchemaComplexContent)
            {
                // A named base is walked once per tracker lifetime via typeNames, and an anonymous
                // base every time since it has no name to record. typeNames is created only by
                // InitRecursionTracker, so that call must come before the walk reaches a named
                // base here.
                XmlSchemaType bc = xsCt.BaseXmlSchemaType;

                if (bc is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType st2 = bc as XmlSchemaComplexType;
                    string rec2Name = st2.Name;
                    if (rec2Name != null)
                    {
                        if (!typeNames.Contains(rec2Name))
                        {
                            typeNames.Add(rec2Name);
                            GetContainedElementsFromType(st2, xseList, schemaNeed);
                        }
                    }
                    else
                    {
                        GetContainedElementsFromType(st2, xseList, schemaNeed);
                    }
                }

                XmlSchemaComplexContent cc = (XmlSchemaComplexContent)cm;
                XmlSchemaContent cont = cc.Content;
                if (cont != null)
                {
                    if (cont is XmlSchemaComplexContentRestriction)
                    {
                        // The restriction's particle is walked after the base type's items are
                        // already in the list.
                        XmlSchemaComplexContentRestriction xcr = (XmlSchemaComplexContentRestriction)cont;
                        processSchemaObject(xcr.Particle, xseList, schemaNeed);
                    }
                    else if (cont is XmlSchemaComplexContentExtension)
                    {
                        XmlSchemaComplexContentExtension xce = (XmlSchemaComplexContentExtension)cont;

                        if (xce.Particle != null)
                        {
                            processSchemaObject(xce.Particle, xseList, schemaNeed);
                        }

                        if ((schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes
                            || schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes)
                            && xce.Attributes != null)
                        {
                            foreach (XmlSchemaObject attributeXso in xce.Attributes)
                            {
                                XmlSchemaObject atObject = attributeXso;
                                processSchemaObject(atObject, xseList, schemaNeed);
                            }
                        }
                    }
                }
            }
            else if (cm is XmlSchemaSimpleContent && cm.Content is XmlSchemaSimpleContentExtension
                && (schemaNeed == XmlEditor.ContainedSchemaNeed.childAttributes
                || schemaNeed == XmlEditor.ContainedSchemaNeed.childElementsAndAttributes))
            {
                // For simple content extended with attributes, the base complex type supplies
                // inherited attributes before the extension's own attributes are added.
                if (xsCt.BaseXmlSchemaType is XmlSchemaComplexType)
                {
                    GetContainedElementsFromType((XmlSchemaComplexType)xsCt.BaseXmlSchemaType, xseList, schemaNeed);
                }
                foreach (XmlSchemaObject atObject in ((XmlSchemaSimpleContentExtension)cm.Content).Attributes)
                {
                    processSchemaObject(atObject, xseList, schemaNeed);
                }
            }
        }

        /// <summary>
        /// Resets all three visited-name lists; call before each independent query so earlier walks
        /// do not hide groups or base types.
        /// </summary>
        public void InitRecursionTracker()
        {
            typeNames = new List<string>();
            groupRefNames = new List<string>();
            groupNames = new List<string>();
        }

        private List<string> groupNames;
        private List<string> groupRefNames;
        private List<string> typeNames;

        /// <summary>
        /// Elements without a compiled type, or with a simple type, add nothing; otherwise their
        /// complex type is walked.
        /// </summary>
        public void GetContainedElements(XmlSchemaElement xse, List<XmlSchemaObject> xseList, XmlEditor.ContainedSchemaNeed schemaNeed)
        {
            XmlSchemaType tp = xse.ElementSchemaType;
            
            if(tp == null)
                return;

            if(tp is XmlSchemaSimpleType)
                return;

            XmlSchemaComplexType st = (XmlSchemaComplexType)tp;

            GetContainedElementsFromType(st, xseList, schemaNeed);
        
        }
    }
}
