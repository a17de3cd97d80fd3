/*
 * Models an XHTML form and turns its fields into HTTP requests through an IHttpClient. Fields come
 * from the base collection and from named FieldSets, and the GetAll methods merge the two.
 * SerializeArguments flattens inputs, checked checkboxes, selects and hidden fields into form data
 * through the client. Submit sends the request at once, while CreateRequest only builds an
 * RWSRequest. A PUT or POST with no data and a file field uploads that local file to the action
 * URL, with the file name appended.
 */
using DRAVEVIO.Robotics.RWS.Common;
using DRAVEVIO.Robotics.RWS.Http;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;


namespace DRAVEVIO.Robotics.RWS.Xhtml.Forms
{
    public class Form: FormFieldCollection
    {
        /// <summary>
        /// Several field sets may share a name, and each name maps to all of them in the order
        /// added.
        /// </summary>
        private Dictionary<String, List<FieldSet>> fieldSetMap = new Dictionary<String, List<FieldSet>>();

        public String Id { set; get; }
        public String TypeName { set; get; }
        public String Method { set; get; }
        public String Action { set; get; }
        public String EncType { set; get; }


        public Form(String id, String action, String method, String enctype = "application/x-www-form-urlencoded;v=2.0")
        {
            this.Id = id;
            this.Action = action;
            this.Method = method;
            this.EncType = enctype;
        }

        /// <summary>
        /// Looks only at the first field stored under each name and returns the first one that is a
        /// file field, or null.
        /// </summary>
        public FormField GetFileFormField()
        {
            foreach (String name in this.formFieldsMap.Keys)
            {
                if (this.formFieldsMap[name][0].FieldType.Equals(FormFieldType.File))
                {
                    return this.formFieldsMap[name][0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first field under the name, or null. GetNamedFormFields returns the whole
        /// list, and also returns null rather than an empty list for an unknown name.
        /// </summary>
        public FormField GetNamedFormField(String name)
        {
            if (!this.formFieldsMap.ContainsKey(name))
            {
                return null;
            }
            return this.formFieldsMap[name][0];
        }

        public IList<FormField> GetNamedFormFields(String name)
        {
            if (!this.formFieldsMap.ContainsKey(name))
            {
                return null;
            }
            return this.formFieldsMap[name];
        }

        /// <summary>
        /// Field set fields come first, then the form's own. The other GetAll methods keep the same
        /// order, which fixes the order of serialized arguments.
        /// </summary>
        public IList<FormField> GetAllHiddenFormFields()
        {
            List<FormField> fields = new List<FormField>();
            foreach (FieldSet fieldSet in this.GetFieldSets())
            {
                fields.AddRange(fieldSet.GetHiddenFormFields());
            }
            fields.AddRange(this.GetHiddenFormFields());
            return fields;
        }

        public IList<FormField> GetAllInputFormFields()
        {
            List<FormField> fields = new List<FormField>();
            foreach (FieldSet fieldSet in this.GetFieldSets())
            {
                fields.AddRange(fieldSet.GetInputFormFields());
            }
            fields.AddRange(this.GetInputFormFields());
            return fields;
        }

        public IList<FormField> GetAllCheckboxFormFields()
        {
            List<FormField> fields = new List<FormField>();
            foreach (FieldSet fieldSet in this.GetFieldSets())
            {
                fields.AddRange(fieldSet.GetCheckboxFormFields());
            }
            fields.AddRange(this.GetCheckboxFormFields());
            return fields;
        }

        public IList<FormField> GetAllSelectFormFields()
        {
            List<FormField> fields = new List<FormField>();
            foreach (FieldSet fieldSet in this.GetFieldSets())
            {
                fields.AddRange(fieldSet.GetSelectFormFields());
            }
            fields.AddRange(this.GetSelectFormFields());
            return fields;
        }

        /// <summary>
        /// Null is ignored. A set whose Name is null makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        public void AddFieldSet(FieldSet fieldSet)
        {
            if (fieldSet != null)
            {
                if (!this.fieldSetMap.ContainsKey(fieldSet.Name))
                {
                    this.fieldSetMap[fieldSet.Name] = new List<FieldSet>();
                }
                this.fieldSetMap[fieldSet.Name].Add(fieldSet);
            }
        }

        public IList<FieldSet> GetFieldSets()
        {
            List<FieldSet> fieldSets = new List<FieldSet>();
            foreach(List<FieldSet> fieldSetList in this.fieldSetMap.Values)
            {
                fieldSets.AddRange(fieldSetList);
            }
            return fieldSets;
        }

        public FieldSet GetFieldSet(String name)
        {
            if (!this.fieldSetMap.ContainsKey(name))
            {
                return null;
            }
            // Returns only the first set added under the name.
            return this.fieldSetMap[name][0];
        }

        /// <summary>
        /// The method is upper-cased before matching, so "get" works, and a null Method throws.
        /// Anything other than GET or DELETE goes to DoPostOrPut, which sends POST for "POST" and
        /// PUT otherwise, so "patch" is sent as PUT.
        /// </summary>
        public async Task<IResponse> Submit(IHttpClient client, string data)
        {
            String formMethod = this.Method.ToUpper();
            string form_action = this.Action;
            // An empty or all-space action throws HttpClientException before any request is made.
            if (string.IsNullOrEmpty(form_action) || string.IsNullOrWhiteSpace(form_action))
            {
                throw new HttpClientException(String.Format("Invalid URL in Form action"));
            }
            if (formMethod.Equals("GET"))
            {
                 return await this.DoGet(client, form_action, data);
            }
            else if (formMethod.Equals("DELETE"))
            {
                // DELETE sends no fields and ignores data. Uri(string) needs an absolute action
                // here.
                return await client.DoDelete(new Uri(form_action));
            }
            else
            {
                return await this.DoPostOrPut(client, formMethod, form_action, data);
            }
        }

        /// <summary>
        /// Passes null data, which lets DoPostOrPut take the file upload path when the form has a
        /// file field.
        /// </summary>
        public async Task<IResponse> Submit(IHttpClient client)
        {
            return await this.Submit(client, null);
        }

        /// <summary>
        /// Builds the request but does not send it. Unlike Submit, it upper-cases with the
        /// invariant culture and always serializes the form's own fields, never a file. For GET the
        /// fields follow a ? in the URL; for methods other than DELETE they become the body.
        /// </summary>
        public IRequest CreateRequest(IHttpClient client)
        {
            String method = this.Method.ToUpper(CultureInfo.InvariantCulture);
            string formAction = this.Action;
            String formEntity = this.SerializeArguments(client);
            if (method.Equals("GET"))
            {
                String getUrl = null;

                if (formEntity != null)
                {
                    getUrl = String.Format(CultureInfo.InvariantCulture, "{0}?{1}", formAction, formEntity);
                }
                else
                {
                    getUrl = formAction;
                }
                // Uri(string) accepts only absolute URIs, so a relative action throws
                // UriFormatException here.
                return new RWSRequest(new Uri(getUrl));
            }
            else if( method.Equals("DELETE"))
            {
                return new RWSRequest(new Uri(formAction));
            }
            else
            {
                return new RWSRequest(new Uri(formAction), formEntity);
            }
        }

        /// <summary>
        /// Takes one of two paths. With no caller data and a file field, the field's value is
        /// treated as a local path and the file's contents become the body. Otherwise a text body
        /// is built.
        /// </summary>
        private async Task<IResponse> DoPostOrPut(IHttpClient client, String formMethod, String formAction, String data)
        {
            if (data == null && this.GetFileFormField() != null)
            {
                // The file field is read as an InputFormField, whose Value holds the local path.
                String fileName = (this.GetFileFormField() as InputFormField).Value;
                if (System.IO.File.Exists(fileName))
                {
                    if ((File.GetAttributes(fileName) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        throw new HttpClientException(string.Format("{0} is a directory. Cannot upload directory.", fileName));
                    }
                    //modify the form action to contain file name
                    string fname = System.IO.Path.GetFileName(fileName);
                    // Adds the file name with exactly one slash: actions ending in /home and
                    // /home/ both become /home/prog.mod for the file prog.mod.
                    if (formAction.EndsWith("/"))
                    {
                        formAction += fname;
                    }
                    else
                    {
                        formAction = formAction + "/" + fname;
                    }

                    // The stream from File.OpenRead goes to the request as its body and is not
                    // closed in this method.
                    RWSRequest request = new RWSRequest(new Uri(formAction), File.OpenRead(fileName));
                    // Only "POST" posts; every other method that reaches here is sent as PUT.
                    if (formMethod.Equals("POST"))
                    {
                        return await client.DoPost(request);
                    }
                    else
                    {
                        return await client.DoPut(request);
                    }
                }
                else
                {
                    throw new HttpClientException(String.Format("File {0} doesn't exist.", fileName));
                }

            }
            else
            {
                // The action is absolute (the parser joins it to the base URL) or relative, which
                // the client resolves against its base address.
                RWSRequest request = new RWSRequest(new Uri(formAction, UriKind.RelativeOrAbsolute));
                // For the default or empty encoding, the caller's data is replaced by the
                // serialized fields and the matching Content-Type is set. Any other EncType sends
                // data as given, with no Content-Type header set here.
                if (this.EncType.Equals("application/x-www-form-urlencoded;v=2.0") || this.EncType.Equals(""))
                {
                    data = this.SerializeArguments(client);
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                }

                // An empty body is still set, so a POST or PUT from this branch always carries an
                // entity.
                if (data == null)
                {
                    data = "";
                }

                request.SetEntity(data);
                if (formMethod.Equals("POST"))
                {
                    return await client.DoPost(request);
                }
                else
                {
                    return await client.DoPut(request);
                }
            }
        }

        /// <summary>
        /// Collects inputs and checked checkboxes, then selects, then hidden fields.
        /// NameValueCollection keeps a repeated name as several values, and client.ToFormData
        /// produces the final string.
        /// </summary>
        private String SerializeArguments(IHttpClient client)
        {
            NameValueCollection keyvals = new NameValueCollection();
            this.SerializeInputArguments(keyvals);
            this.SerializeSelectArguments(keyvals);
            this.SerializeHiddenArguments(keyvals);
            return client.ToFormData(keyvals);
        }

        private void SerializeHiddenArguments(NameValueCollection keyvals)
        {
            IList<FormField> hiddenFields = this.GetAllHiddenFormFields();
            foreach (FormField field in hiddenFields)
            {
                InputFormField inputField = field as InputFormField;
                keyvals.Add(inputField.Name, inputField.Value);
            }
        }

        private void SerializeSelectArguments(NameValueCollection keyvals)
        {
            IList<FormField> selectFields = this.GetAllSelectFormFields();
            foreach (FormField field in selectFields)
            {
                SelectFormField selectField = field as SelectFormField;
                // Each select contributes only its selected option, under its own name.
                keyvals.Add(selectField.Name, selectField.GetSelectedOption());
            }
        }

        private void SerializeInputArguments(NameValueCollection keyvals)
        {
            IList<FormField> inputFields = this.GetAllInputFormFields();
            foreach (FormField field in inputFields)
            {
                InputFormField inputField = field as InputFormField;
                keyvals.Add(inputField.Name, inputField.Value);
            }

            IList<FormField> checkboxFields = this.GetAllCheckboxFormFields();
            foreach (FormField field in checkboxFields)
            {
                CheckboxFormField checkboxField = field as CheckboxFormField;
                // Unchecked boxes are left out entirely, as in HTML form submission.
                if (checkboxField.Checked)
                {
                    keyvals.Add(checkboxField.Name, checkboxField.Value);
                }
            }
        }

        /// <summary>
        /// Joins the caller's entity and the serialized fields into one query string, with the
        /// caller's part first: entity a=1 with fields b=2 gives action?a=1&amp;b=2. When both are
        /// empty, the action is requested as it is.
        /// </summary>
        private async Task<IResponse> DoGet(IHttpClient client, string form_action, string form_entity)
        {
            String formData = this.SerializeArguments(client);
            if (String.IsNullOrEmpty(form_entity) && String.IsNullOrEmpty(formData))
            {
                return await client.DoGet(new Uri(form_action));
            }
            else
            {
                string actionUrl = null;
                if (String.IsNullOrEmpty(form_entity))
                {
                    actionUrl = String.Format("{0}?{1}", form_action, formData);
                }
                else if (String.IsNullOrEmpty(formData))
                {
                    actionUrl = String.Format("{0}?{1}", form_action, form_entity);
                }
                else
                {
                    actionUrl = String.Format("{0}?{1}&{2}", form_action, form_entity, formData);
                }
                return await client.DoGet(new Uri(actionUrl));
            }
        }



    }
}
