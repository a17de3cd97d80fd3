/*
 * Holds the parsed form model. A FormCollection maps form ids to forms, and a FormFieldCollection
 * groups fields by name, so several fields can share one name. Each type query on the field map
 * checks only the first field stored under a name, then returns that field or the whole group, so
 * a group is classed by whichever field was added first. Field types come from the InputFormField,
 * CheckboxFormField and SelectFormField constructors. A select field keeps its options in order
 * and selects by value.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RWS.Xhtml.Forms
{
    public class FormCollection
    {
        // Internal map of all forms.
        private Dictionary<String, Form> formsList = new Dictionary<String, Form>();

        public void AddForm(Form form)
        {
            if (form != null)
            {
                // Keyed by Id, so a second form with the same id replaces the first. A null Id
                // makes the dictionary throw ArgumentNullException.
                formsList[form.Id] = form;
            }
        }

        /// <summary>
        /// Returns the dictionary's live value view, not a copy. Forms added later show up in it,
        /// and adding one while it is being enumerated makes the enumeration throw.
        /// </summary>
        public Dictionary<String, Form>.ValueCollection GetForms()
        {
            return this.formsList.Values;
        }

        public Form GetForm(String formId)
        {
            // A null, empty or unknown id gives null rather than an exception.
            if (!string.IsNullOrEmpty(formId) && formsList.ContainsKey(formId))
            {
                return formsList[formId];
            }
            return null;
        }

        public int Size()
        {
            return formsList.Count;
        }
    }

    public abstract class FormFieldCollection
    {
        protected Dictionary<String, IList<FormField>> formFieldsMap = new Dictionary<String, IList<FormField>>();

        public void AddFormField(FormField formField)
        {
            if (formField != null)
            {
                // The first field with a new name opens its list, and later fields with that name
                // are appended. Every stored list therefore holds at least one entry, which the
                // [0] lookups below rely on. A null Name makes the dictionary throw.
                if (!formFieldsMap.ContainsKey(formField.Name))
                {
                    formFieldsMap[formField.Name] = new List<FormField>();
                }

                formFieldsMap[formField.Name].Add(formField);
            }
        }

        public InputFormField GetFirstInputFormField(String name)
        {
            if (!String.IsNullOrEmpty(name) && formFieldsMap.ContainsKey(name))
            {
                // Only a first field of type Text is returned. A Hidden, File or other field under
                // the name gives null. The cast holds for fields built by the InputFormField
                // constructors, which are the ones that set Text.
                if (formFieldsMap[name][0].FieldType.Equals(FormFieldType.Text))
                {
                    return (InputFormField)formFieldsMap[name][0];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every group whose first field is not Hidden, copied whole in the dictionary's
        /// key order. For example, groups a (Text, two fields), b (Hidden) and c (Select) give both
        /// a fields and then c. Later Hidden fields inside a non-Hidden group are still included.
        /// </summary>
        public IList<FormField> GetFormFields()
        {
            List<FormField> inputFields = new List<FormField>();

            foreach (String key in formFieldsMap.Keys)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    if (!formFieldsMap[key][0].FieldType.Equals(FormFieldType.Hidden))
                    {   // Hidden fields are filtered out
                        inputFields.AddRange(formFieldsMap[key]);
                    }
                }
            }
            return inputFields;
        }

        /// <summary>
        /// Only groups whose first field is Text are returned, so File, Hidden, Checkbox and Select
        /// groups are left out. A group stored under an empty name is skipped.
        /// </summary>
        public IList<FormField> GetInputFormFields()
        {
            List<FormField> inputFields = new List<FormField>();

            foreach (String key in formFieldsMap.Keys)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    if (formFieldsMap[key][0].FieldType.Equals(FormFieldType.Text))
                    {
                        inputFields.AddRange(formFieldsMap[key]);
                    }
                }
            }
            return inputFields;
        }

        /// <summary>
        /// Same walk with the test turned to Hidden. Each query builds a new list, so callers can
        /// change the result without touching the map.
        /// </summary>
        public IList<FormField> GetHiddenFormFields()
        {
            List<FormField> hiddenFields = new List<FormField>();

            foreach (String key in formFieldsMap.Keys)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    if (formFieldsMap[key][0].FieldType.Equals(FormFieldType.Hidden))
                    {
                        hiddenFields.AddRange(formFieldsMap[key]);
                    }
                }
            }
            return hiddenFields;
        }

        public IList<FormField> GetCheckboxFormFields()
        {
            List<FormField> checkboxFields = new List<FormField>();

            foreach (String key in formFieldsMap.Keys)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    if (formFieldsMap[key][0].FieldType.Equals(FormFieldType.Checkbox))
                    {
                        checkboxFields.AddRange(formFieldsMap[key]);
                    }
                }
            }
            return checkboxFields;
        }

        public IList<FormField> GetSelectFormFields()
        {
            List<FormField> selectFields = new List<FormField>();

            foreach (String key in formFieldsMap.Keys)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    if (formFieldsMap[key][0].FieldType.Equals(FormFieldType.Select))
                    {
                        selectFields.AddRange(formFieldsMap[key]);
                    }
                }
            }
            return selectFields;
        }

        /// <summary>
        /// Each field that carries the class is added once; the others under its name are not.
        /// </summary>
        public IList<FormField> GetFormFieldsWithClass(String className)
        {
            List<FormField> formFields = new List<FormField>();
            foreach (String key in formFieldsMap.Keys)
            {
                foreach (var field in formFieldsMap[key])
                {
                    // Matching is exact and case-sensitive. Fields without a class are skipped,
                    // and Equals(null) is false, so a null className matches nothing.
                    if (field.ClassName != null && field.ClassName.Equals(className))
                    {
                        formFields.Add(field);
                    }
                }
            }
            return formFields;
        }

        /// <summary>
        /// Gives the first field stored under the name, whatever its type.
        /// </summary>
        public FormField GetFormField(string name)
        {
            if (!string.IsNullOrEmpty(name) && formFieldsMap.ContainsKey(name))
            {
                return formFieldsMap[name][0];
            }
            return null;
        }

        public IList<FormField> GetFormFields(string name)
        {
            if (!string.IsNullOrEmpty(name) && formFieldsMap.ContainsKey(name))
            {
                // Returns the stored list itself, not a copy, so adding to or removing from the
                // result changes this collection.
                return formFieldsMap[name];
            }
            return null;
        }
    }

    public abstract class FormField
    {
        public FormFieldType FieldType { get; set; }

        public String ClassName { get; set; }

        public String Name { get; set; }

        protected FormField(String name)
        {
            this.Name = name;
        }
    }

    /// <summary>
    /// The one-argument constructor makes a Text field. The parser overwrites FieldType afterwards
    /// for hidden and file inputs.
    /// </summary>
    public class InputFormField : FormField
    {
        public String Value { get; set; }

        public InputFormField(String name)
            : base(name)
        {
            this.FieldType = FormFieldType.Text;
        }

        public InputFormField(String name, FormFieldType type) : base(name)
        {
            this.FieldType = type;
        }
    }

    public class CheckboxFormField : FormField
    {
        public String Value { get; set; }

        public bool Checked { get; set; }

        public CheckboxFormField(String name)
            : base(name)
        {
            this.FieldType = FormFieldType.Checkbox;
        }
    }

    /// <summary>
    /// Multiple only records the markup flag. SetSelectedOption still clears every option whose
    /// value differs from the chosen one.
    /// </summary>
    public class SelectFormField : FormField
    {
        public bool Multiple { get; set; }

        public class Option
        {
            public String Value { get; set; }

            private bool selected;

            public Option(String value)
            {
                this.Value = value;
                this.selected = false;
            }

            public Option(String value, bool selected)
            {
                this.Value = value;
                this.selected = selected;
            }

            public bool IsSelected()
            {
                return this.selected;
            }

            public void SetSelected(bool select)
            {
                this.selected = select;
            }
        }


        [Serializable()]
        public class InvalidOptionException : Exception
        {
            public InvalidOptionException() : base() { }
            public InvalidOptionException(String message) : base(message) { }
            public InvalidOptionException(String message, Exception inner) : base(message, inner) { }

            protected InvalidOptionException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }

        private List<Option> options = new List<Option>();

        public SelectFormField(string name) : base(name)
        {
            this.FieldType = FormFieldType.Select;
        }

        public void AddOption(Option option)
        {
            this.options.Add(option);
        }

        public IList<string> GetAvailableOptions()
        {
            List<string> optionValues = new List<string>();
            foreach (Option option in this.options)
            {
                optionValues.Add(option.Value);
            }
            return optionValues;
        }

        /// <summary>
        /// An unknown value throws InvalidOptionException before any option changes. Otherwise each
        /// option equal to the value is selected and all others are cleared. For example, options
        /// a, b, a with "a" leave the first and third selected.
        /// </summary>
        public void SetSelectedOption(string value)
        {
            if (!this.GetAvailableOptions().Contains(value))
            {
                throw new InvalidOptionException(value + " not allowed");
            }

            foreach (Option option in this.options)
            {
                if (option.Value.Equals(value))
                {
                    option.SetSelected(true);
                }
                else
                {
                    option.SetSelected(false);
                }
            }
        }

        /// <summary>
        /// Returns the first selected option's value in list order, or null when none is selected.
        /// Later selected options are not reported.
        /// </summary>
        public String GetSelectedOption()
        {
            foreach (Option option in this.options)
            {
                if (option.IsSelected())
                {
                    return option.Value;
                }
            }
            return null;
        }
    }
}
