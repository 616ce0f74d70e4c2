/*
 * Provides reflection helpers. One reads an instance field by name, and the other copies an
 * object's properties and public fields into an ExpandoObject so callers can use dynamic member
 * access.
 */
using System;
using System.Dynamic;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;

namespace hudclock.src.busineslogic {
    public static class Reflector {
        public static object GetFieldValue(this object obj, string fieldName) {
            if(obj == null) {
                throw new ArgumentNullException(nameof(obj));
            }

            var fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            for(int i = 0; i < fields.Length; i++) {
                if(fields[i].Name.Equals(fieldName)) {
                    return fields[i].GetValue(obj);
                }
            }

            // Null is returned both when no field matches and when the matching field holds null.
            return null;
        }

        

        public static ExpandoObject ToDynamic(this object value) {
            IDictionary<string, object> expando = new ExpandoObject();

            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value.GetType()))
                expando.Add(property.Name, property.GetValue(value));

            // Without binding flags, GetFields returns only public fields, including static ones.
            var fields = value.GetType().GetFields();

            foreach (var field in fields) {
                expando.Add(field.Name, field.GetValue(value));
            }

            return expando as ExpandoObject;
        }
       
    }
}
