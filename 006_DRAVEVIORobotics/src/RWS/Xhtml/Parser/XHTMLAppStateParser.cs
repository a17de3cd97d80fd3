/*
 * Turns an XHTML response into an AppState. The base URL and title come from the head, a div of
 * class status gives a message and a numeric code, and a div of class state becomes a resource
 * list, a set of forms or a plain set of links. Element lookup goes through XPathParser, which
 * queries in the XHTML namespace, while the methods here read attributes and build Link, Resource,
 * Form and field objects. Every href and form action is prefixed with the base URL by string
 * concatenation, so the base URL is read first and passed down to each builder. The string
 * overload maps any failure to null.
 */
using System;
using System.Xml;
using DRAVEVIO.Robotics.RWS.Common;
using DRAVEVIO.Robotics.RWS.Xhtml.Forms;

namespace DRAVEVIO.Robotics.RWS.Xhtml.Parser
{
    public static class XHTMLAppStateParser
    {
        /// <summary>
        /// Attempts to create an AppState from the XHTML representation.
        /// </summary>
        /// <param name="xmlDoc">XML document containing XHTML content.</param>
        /// <returns>AppState object.</returns>
        public static AppState ToAppState(XmlDocument xmlDoc)
        {
            AppState appState = null;
            // A null document gives null rather than an empty AppState.
            if (xmlDoc != null)
            {
                appState = new AppState();
                // Read before the state div because every builder below prefixes links and actions
                // with it. With no base element it is null.
                appState.BaseUrl = XPathParser.GetBaseUrl(xmlDoc);
                appState.Title = XPathParser.GetTitle(xmlDoc);
                XmlNode statusDivElement = XPathParser.GetDivWithClass(xmlDoc, "status");
                // Status and State stay null when their div is missing. Only the first div of each
                // class is read, and the class attribute must equal the name exactly, so a div
                // with class "state x" is not found.
                appState.Status = (statusDivElement != null ? GetStatus(statusDivElement) : null);
                XmlNode stateDivElement = XPathParser.GetDivWithClass(xmlDoc, "state");
                appState.State = (stateDivElement != null ? GetResourceState(stateDivElement, appState.BaseUrl) : null);
            }

            return appState;
        }

        public static AppState ToAppState(string representation)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch any external DTD or entity that the text
            // refers to.
            xmlDoc.XmlResolver = null;
            try
            {
                // Null or empty text returns null without parsing.
                if (!String.IsNullOrEmpty(representation))
                {
                    xmlDoc.LoadXml(representation);
                    return ToAppState(xmlDoc);
                }
                return null;
            }
            catch (Exception)
            {
                // Every exception becomes null here: malformed XML, and also the
                // AppStateParserException thrown for a bad status code. The XmlDocument overload
                // lets that exception reach its caller instead.
                return null;
            }
        }

        /// <summary>
        /// Gets a state from the state XmlDivElement.
        /// </summary>
        /// <param name="stateDivElement">XmlDivElement containing api/aug/state XmlDivElement.</param>
        /// <param name="baseUrl">Base URL.</param>
        /// <returns>ResourceState if there is a Ul element (list) present, else a State object.</returns>
        private static State GetResourceState(XmlNode stateDivElement, Uri baseUrl)
        {
            // Check presence of list element (ul) for ResourceState
            if (XPathParser.GetList(stateDivElement) != null)
            {
                // A ul anywhere below the div selects this branch. AddResources, however, reads
                // only li items of a ul that is a direct child of the div, so a ul nested deeper
                // yields a state with links but no resources.
                ResourceState resourceState = new ResourceState();
                //Add links to self, to parent/default resource...
                AddLinks(resourceState, stateDivElement, baseUrl.ToString());
                //Add navigation links if any...
                AddNavigationLinks(resourceState, stateDivElement, baseUrl.ToString());
                //Add any resources...
                AddResources(resourceState, stateDivElement, baseUrl.ToString());

                return resourceState;
            }
            else if (XPathParser.GetFormsInElement(stateDivElement).Count > 0)
            {
                // Reached only when the div holds no ul, so a div with both a list and forms is
                // read as a resource list and its forms are dropped.
                FormResourceState formResourceState = new FormResourceState();
                formResourceState.SetFormCollection(GetFormsInResourceState(stateDivElement, baseUrl.ToString()));
                return formResourceState;
            }
            else
            {
                // With neither a list nor forms, the state carries only the div's direct links and
                // its navigation links.
                ResourceState resourceState = new ResourceState();
                AddLinks(resourceState, stateDivElement, baseUrl.ToString());
                AddNavigationLinks(resourceState, stateDivElement, baseUrl.ToString());
                return resourceState;
            }
        }

        /// <summary>
        /// Gets all the forms from the XmlNode.
        /// </summary>
        /// <param name="xmlNode">XmlNode containing the forms.</param>
        /// <param name="baseUrl">Base URL</param>
        /// <returns>FormCollection containing all forms contained in the XmlNode.</returns>
        private static FormCollection GetFormsInResourceState(XmlNode xmlNode, string baseUrl)
        {
            FormCollection formCollection = null;
            // A null node gives null. Otherwise a collection is returned even when no form
            // qualifies.
            if (xmlNode != null)
            {
                XmlNodeList formElements = XPathParser.GetFormsInElement(xmlNode);

                formCollection = new FormCollection();
                foreach (XmlNode formElement in formElements)
                {
                    // get formFields from element, if present
                    XmlNodeList formFields = XPathParser.GetFormFields(formElement);
                    string formId = (formElement.Attributes["id"] != null) ? formElement.Attributes["id"].Value : string.Empty;
                    // A form without an id, or without a method attribute, is skipped entirely.
                    if (!string.IsNullOrEmpty(formId))
                    {
                        string action = (formElement.Attributes["action"] != null) ? formElement.Attributes["action"].Value : string.Empty;
                        string method = (formElement.Attributes["method"] != null) ? formElement.Attributes["method"].Value : string.Empty;
                        if (!string.IsNullOrEmpty(method))
                        {
                            string encodingType = (formElement.Attributes["enctype"] != null) ? formElement.Attributes["enctype"].Value : string.Empty;
                            // Example: base "B/" and action "run" give "B/run". No separator is
                            // inserted, and an empty or missing action makes the form target the
                            // base URL itself.
                            action = (string.IsNullOrEmpty(action)) ? baseUrl : baseUrl + action;
                            Form form = new Form(formId, action, method, encodingType);
                            if (formElement.Attributes["class"] != null)
                            {
                                form.TypeName = formElement.Attributes["class"].Value;
                            }
                            // First handle form fields not in any fieldset element
                            foreach (var xmlFormFieldElement in formFields)
                            {
                                // formFields holds only input and select elements that are direct
                                // children of the form. Fields wrapped in any element other than a
                                // fieldset are therefore not collected.
                                FormField formField = GetFormField((XmlNode)xmlFormFieldElement);
                                if (formField != null)
                                {
                                    if (formField.FieldType != FormFieldType.Submit && formField.FieldType != FormFieldType.Button)
                                    {
                                        form.AddFormField(formField);
                                    }
                                }
                            }
                            // handle fieldsets in form, if any
                            XmlNodeList fieldSets = XPathParser.GetFieldSets(formElement);
                            // Fieldsets are found at any depth, and each one collects inputs and
                            // selects at any depth beneath it. A field inside a nested fieldset is
                            // therefore added to both the outer and the inner FieldSet.
                            if (fieldSets != null && fieldSets.Count > 0)
                            {
                                foreach (XmlNode xmlFieldsetElement in fieldSets)
                                {
                                    // A fieldset is named by its name or else its class attribute;
                                    // with neither its name is empty.
                                    var fieldSet = new FieldSet(xmlFieldsetElement.Attributes["name"] != null ? xmlFieldsetElement.Attributes["name"].Value : xmlFieldsetElement.Attributes["class"]?.Value ?? string.Empty);
                                    foreach (var xmlFormFieldsOfFieldset in XPathParser.GetFieldSetFormFields(xmlFieldsetElement))
                                    {
                                        FormField formFieldOfFieldset = GetFormField((XmlNode)xmlFormFieldsOfFieldset);
                                        if (formFieldOfFieldset != null)
                                        {
                                            if (formFieldOfFieldset.FieldType != FormFieldType.Submit && formFieldOfFieldset.FieldType != FormFieldType.Button)
                                            {
                                                fieldSet.AddFormField(formFieldOfFieldset);
                                            }
                                        }
                                    }
                                    if (fieldSet.GetFormFields().Count > 0)
                                    {   // Only adds field set if it contains any form fields
                                        form.AddFieldSet(fieldSet);
                                    }
                                }  
                            }
                            // Added after its fields and fieldsets. A later form with the same id
                            // replaces this one in the collection.
                            formCollection.AddForm(form);
                        }
                    }
                }
            }
            return formCollection;
        }

        /// <summary>
        /// Gets the form field from the XmlNode. 
        /// </summary>
        /// <param name="xmlNode">XmlNode to parse.</param>
        /// <returns>FormField containing information.</returns>
        private static FormField GetFormField(XmlNode xmlNode)
        {
            // Element names are compared without regard to case. Anything other than input or
            // select yields null and is left out.
            if (xmlNode.Name.Equals("input", StringComparison.InvariantCultureIgnoreCase))
            {
                String type = string.Empty;
                if( xmlNode.Attributes["type"] != null)
                {
                   type = xmlNode.Attributes["type"].Value;   
                }

                // An input with no type attribute is dropped along with submit and button inputs,
                // so the callers receive no field for them.
                if (string.IsNullOrEmpty(type) || type.Equals("submit") || type.Equals("button")) // to filter out submit and button form fields
                {
                    return null;
                }

                string value = string.Empty;
                if( xmlNode.Attributes["value"] != null)
                {
                   value = xmlNode.Attributes["value"].Value;   
                }

                string name = string.Empty;
                if( xmlNode.Attributes["name"] != null)
                {
                   name = xmlNode.Attributes["name"].Value;
                }
                // Nameless inputs are dropped, since fields are stored and looked up by name.
                if (string.IsNullOrEmpty(name))
                {
                    return null;
                }
                // Only checkbox gets its own field class. Every other remaining type, such as
                // text, hidden, file or password, goes to GetInputFormField.
                if (type.Equals("checkbox", StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetCheckboxFormField(xmlNode, value, name);
                }

                return GetInputFormField(xmlNode, type, value, name);
            }
            else if (xmlNode.Name.Equals("select", StringComparison.InvariantCultureIgnoreCase))
            {
                return GetSelectFormField(xmlNode);
            }
            return null;
        }

        /// <summary>
        /// Gets the select form field from the XmlNode.
        /// </summary>
        /// <param name="xmlNode">XmlNode containing the select form field.</param>
        /// <returns>The SelectFormField.</returns>
        private static FormField GetSelectFormField(XmlNode xmlNode)
        {
            string name = string.Empty;
            if( xmlNode.Attributes["name"] != null)
            {
               name = xmlNode.Attributes["name"].Value;
            }
            
            // A select without a name gives null and is left out of the form.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            SelectFormField selectField = new SelectFormField(name);

            if (xmlNode.Attributes["class"] != null)
            {
                selectField.ClassName = xmlNode.Attributes["class"].Value;
            }

            string multiple = null;
            if( xmlNode.Attributes["multiple"] != null)
            {
               multiple = xmlNode.Attributes["multiple"].Value;
            }
            
            // Presence alone decides, so multiple="" and multiple="false" both give true.
            selectField.Multiple = multiple != null;

            // Every child element becomes an option, with no check of its element name. Text and
            // comment children are skipped.
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string optionValue = null;
                if (childNode.Attributes["value"] != null)
                {
                    optionValue = childNode.Attributes["value"].Value;
                }
                string selected = null;
                if (childNode.Attributes["selected"] != null)
                {
                    selected = childNode.Attributes["selected"].Value;
                }
                // An option is selected when the attribute exists, whatever its value. A missing
                // value attribute leaves the option's value null.
                SelectFormField.Option option = new SelectFormField.Option(optionValue, selected != null);
                selectField.AddOption(option);
            }
            return selectField;
        }

        /// <summary>
        /// Gets an input form field from the XmlNode.
        /// </summary>
        /// <param name="xmlNode">Contains an input element.</param>
        /// <param name="type">Type of input field.</param>
        /// <param name="value">Value of input.</param>
        /// <param name="name">Name of input form field.</param>
        /// <returns>The InputFormField.</returns>
        private static FormField GetInputFormField(XmlNode xmlNode, string type, string value, string name)
        {
            // Value is the empty string when the input had no value attribute, as set by
            // GetFormField.
            InputFormField inputFormField = new InputFormField(name);
            inputFormField.Value = value;

            if (xmlNode.Attributes["class"] != null)
                inputFormField.ClassName = xmlNode.Attributes["class"].Value;
            
            // The constructor has already set Text, which stays for any type other than hidden or
            // file. For example, type="password" or type="number" yields a Text field.
            if (type.Equals("text", StringComparison.InvariantCultureIgnoreCase))
                inputFormField.FieldType = FormFieldType.Text;
            else if (type.Equals("hidden", StringComparison.InvariantCultureIgnoreCase))
                inputFormField.FieldType = FormFieldType.Hidden;
            else if (type.Equals("file", StringComparison.InvariantCultureIgnoreCase))
                inputFormField.FieldType = FormFieldType.File;

            return inputFormField;
        }

        /// <summary>
        /// Gets a checkbox form field from the XmlNode.
        /// </summary>
        /// <param name="xmlNode">Contains an select element.</param>
        /// <param name="value">Value of checkbox.</param>
        /// <param name="name">Name of checkbox.</param>
        /// <returns>The CheckboxFormField.</returns>
        private static FormField GetCheckboxFormField(XmlNode xmlNode, string value, string name)
        {
            CheckboxFormField checkboxFormField = new CheckboxFormField(name);

            string isChecked = null;
            if( xmlNode.Attributes["checked"] != null)
            {
               isChecked = xmlNode.Attributes["checked"].Value;
            }
            
            // The presence of checked sets Checked, whatever its value. Otherwise Checked stays at
            // the bool default of false.
            if (isChecked != null)
            {
                checkboxFormField.Checked = true;
            }

            checkboxFormField.Value = value;

            if (xmlNode.Attributes["class"] != null)
            {
                checkboxFormField.ClassName = xmlNode.Attributes["class"].Value;
            }

            return checkboxFormField;
        }

        /// <summary>
        /// Adds resources to a state.
        /// </summary>
        /// <param name="state">State to add resources to.</param>
        /// <param name="stateDivElement">XmlElement containing a ul element with resources.</param>
        /// <param name="baseUrl">Base URL</param>        
        private static void AddResources(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {
            // Each li directly under a ul that is a direct child of the state div becomes a
            // top-level Resource. Each li of a ul directly inside that item becomes its child.
            // Items nested deeper are not turned into resources of their own.
            foreach (XmlNode resourceElem in XPathParser.GetListItems(stateDivElement))
            {
                Resource appResource = new Resource();
                // Links and spans are searched among all descendants of the item, so a parent
                // resource also receives the links and properties of its child items.
                AddLinksToResource(appResource, resourceElem, baseUrl);
                AddPropertiesToResource(appResource, resourceElem);
                state.AddResource(appResource);

                foreach (XmlNode childResourceElem in XPathParser.GetListItems(resourceElem))
                {
                    Resource childAppResource = new Resource();
                    AddLinksToResource(childAppResource, childResourceElem, baseUrl);
                    AddPropertiesToResource(childAppResource, childResourceElem);
                    appResource.AddResource(childAppResource);
                }
            }
        }

        /// <summary>
        /// Adds properties to a resource.
        /// </summary>
        /// <param name="resource">Resource to add resources to.</param>
        /// <param name="resourceElem">XmlElement containing a resource.</param>
        private static void AddPropertiesToResource(Resource resource, XmlNode resourceElem)
        {
            string typeName = string.Empty;
            string instanceName = string.Empty;
            if (resourceElem.Attributes["class"] != null)
            {
                typeName = resourceElem.Attributes["class"].Value;
            }
            if (resourceElem.Attributes["title"] != null)
            {
                instanceName = resourceElem.Attributes["title"].Value;
            }
                
            // Both names are set even when class or title is missing, to the empty string.
            resource.TypeName = typeName;
            resource.InstanceName = instanceName;
            // Each span becomes a property named by its class and valued by its full inner text. A
            // span with no class is added under the empty name.
            foreach (XmlNode property in XPathParser.GetSpans(resourceElem))
            {
                string name = string.Empty;
                if( property.Attributes["class"] != null)
                {
                   name = property.Attributes["class"].Value;   
                }
                string value = property.InnerText;
                resource.AddProperty(name,value);
            }
        }

        /// <summary>
        /// Adds Links to a resource.
        /// </summary>
        /// <param name="resource">Resource to add links to.</param>
        /// <param name="resourceElem">XmlElement containing a resource.</param>
        /// <param name="baseUrl">Base URL.</param>
        private static void AddLinksToResource(Resource resource, XmlNode resourceElem, string baseUrl)
        {
            foreach (XmlNode linkElem in XPathParser.GetLinks(resourceElem))
            {
                Link link = new Link();
                if (linkElem.Attributes["href"] != null)
                {
                    // The base URL and the href attribute are joined as plain strings. A link
                    // without href gets no Href assigned here.
                    link.Href = baseUrl + linkElem.Attributes["href"].Value;
                }                
                
                // rel wins over class when both are present.
                if (linkElem.Attributes["rel"] != null)
                {
                    link.Relation = linkElem.Attributes["rel"].Value;
                }                              
                else if (linkElem.Attributes["class"] != null)
                {
                    link.Relation = linkElem.Attributes["class"].Value;
                }
                
                // Relation is compared exactly and case-sensitively. A later action or self link
                // overwrites an earlier one, so the last of each wins. All other links are added
                // in document order.
                if (link.Relation != null && link.Relation.Equals("action"))
                {
                    resource.Action = link;
                }
                else if (link.Relation != null && link.Relation.Equals("self"))
                {
                    resource.Self = link;
                }
                else
                {
                    resource.AddLink(link);
                }
            }
        }

        /// <summary>
        /// Adds Links to a state.
        /// </summary>
        /// <param name="state">State to add links to.</param>
        /// <param name="stateDivElement">XmlElement containing a resource.</param>
        /// <param name="baseUrl">Base URL.</param>
        private static void AddLinks(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {
            // Only a elements that are direct children of the state div are read here, unlike the
            // descendant search used for resources. The rel-over-class choice and the action/self
            // routing match AddLinksToResource.
            foreach (XmlNode linkElem in XPathParser.GetTopLevelLinks(stateDivElement))
            {
                Link link = new Link();

                if (linkElem.Attributes["rel"] != null)
                {
                    link.Relation = linkElem.Attributes["rel"].Value;
                }                
                else if (linkElem.Attributes["class"] != null)
                {
                    link.Relation = linkElem.Attributes["class"].Value;
                }
                
                if (linkElem.Attributes["href"] != null)
                {
                    link.Href = baseUrl + linkElem.Attributes["href"].Value;
                }

                if (link.Relation != null && link.Relation.Equals("action"))
                {
                    state.Action = link;
                }
                else if (link.Relation != null && link.Relation.Equals("self"))
                {
                    state.Self = link;
                }
                else
                {
                    state.AddLink(link);
                }
            }
        }

        /// <summary>
        /// Adds Navigation links to a state.
        /// </summary>
        /// <param name="state">State to add links to.</param>
        /// <param name="stateDivElement">XmlElement containing a resource.</param>
        /// <param name="baseUrl">Base URL.</param>
        private static void AddNavigationLinks(ResourceState state, XmlNode stateDivElement, string baseUrl)
        {
            // Each relation is searched among all descendants of the div and only its first match
            // is used. At most four navigation links are added, in the order next, previous,
            // first, last.
            XmlNode nextLink = XPathParser.GetLinkWithRelation(stateDivElement, "next");
            XmlNode previousLink = XPathParser.GetLinkWithRelation(stateDivElement, "previous");
            XmlNode firstLink = XPathParser.GetLinkWithRelation(stateDivElement, "first");
            XmlNode lastLink = XPathParser.GetLinkWithRelation(stateDivElement, "last");

            // A navigation a element that is also a direct child of the div has already been added
            // by AddLinks, so it appears in both lists.
            if (nextLink != null)
            {
                state.AddNavigationLink(CreateLink(nextLink, baseUrl));
            }

            if (previousLink != null)
            {
                state.AddNavigationLink(CreateLink(previousLink, baseUrl));
            }

            if (firstLink != null)
            {
                state.AddNavigationLink(CreateLink(firstLink, baseUrl));
            }

            if (lastLink != null)
            {
                state.AddNavigationLink(CreateLink(lastLink, baseUrl));
            }
        }

        /// <summary>
        /// Creates a link from an XmlNode.
        /// </summary>
        /// <param name="xmlNode">XmlNode containing link information.</param>
        /// <param name="baseUrl">Base URL.</param>
        /// <returns>The resulting link.</returns>
        private static Link CreateLink(XmlNode xmlNode, string baseUrl)
        {
            Link link = new Link();

            if (xmlNode.Attributes["href"] != null)
            {
                link.Href = baseUrl + xmlNode.Attributes["href"].Value;
            }
            // Only rel is read here, with no class fallback. The lookup matched on @rel, so the
            // attribute is present on every node passed in.
            if (xmlNode.Attributes["rel"] != null)
            {
                link.Relation = xmlNode.Attributes["rel"].Value;
            }           
            return link;
        }

        /// <summary>
        /// Gets the status of the XmlNode.
        /// </summary>
        /// <param name="xmlNode">XmlNode containing status information.</param>
        /// <returns>The AppStateStatus.</returns>
        private static AppStateStatus GetStatus(XmlNode xmlNode)
        {
            AppStateStatus status = null;
            XmlNodeList statusText = XPathParser.GetSpans(xmlNode);
            // A status div with no spans gives a null status rather than an empty one.
            if (statusText.Count > 0)
            {
                status = new AppStateStatus();
            }
            foreach (XmlNode statusNode in statusText)
            {
                string id = string.Empty;
                if( statusNode.Attributes["class"] != null)
                {
                   id = statusNode.Attributes["class"].Value;
                }
                string value = statusNode.InnerText;

                // Spans are matched by exact class. Spans with no class or another class are
                // ignored, and a later msg or code span overwrites an earlier one.
                if(!string.IsNullOrEmpty(id))
                {
                   if (id.Equals("msg"))
                   {
                     status.Message = value;
                   }
                   else if (id.Equals("code"))
                   {
                      try
                      {
                          // Example: "42" gives 42. An empty string or "4.2" raises
                          // FormatException, and "3000000000" raises OverflowException. Each is
                          // rethrown as AppStateParserException, with the library message appended
                          // directly after the fixed text.
                          status.Code = Convert.ToInt32(value);
                      }
                      catch (FormatException e)
                      {
                          throw new AppStateParserException("Input string is not a sequence of digits." + e.Message);
                      }
                      catch (OverflowException e)
                      {
                          throw new AppStateParserException("The number cannot fit in an Int32." + e.Message);
                      }
                    }
                }
            }
                   
        return status;
        }
    }
}
