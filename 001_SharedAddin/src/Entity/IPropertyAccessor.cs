/*
 * Contract to set, read and remove a named schema property on any object.
 */
namespace SharedAddin.Entity
{
    public interface IPropertyAccessor
    {
        void SetProperty(object pObject, string pSchemaName, object pValue);
        void RemoveProperty(object pObject, string pSchemaName);
        object GetProperty(object pObject, string pSchemaName);
    }
}
