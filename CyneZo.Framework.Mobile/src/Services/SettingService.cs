using System;
using System.ComponentModel;
using System.Text;

namespace CyneZo.Framework.Mobile.Services
{
    public interface ISettingService
    {
        T GetSetting<T>(string key, T def);
        void SaveSetting<T>(string key, T value);
    }

    /// <summary>
    /// One stored setting; its Id is derived from the key.
    /// </summary>
    public class Setting : IDataObject
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Keeps each setting as an invariant string in the object store, so settings outlive the app.
    /// </summary>
    class SettingService : ISettingService
    {
        SettingService()
        {
        }

        IDataService Store
        {
            get { return ServiceRepository.GetService<IDataService>(); }
        }

        static Guid IdOf(string key)
        {
            return new Guid(Cryptography.Digest.MD5.Compute(Encoding.UTF8.GetBytes(key)));
        }

        public T GetSetting<T>(string key, T def)
        {
            var s = Store.LoadObject<Setting>(IdOf(key));
            return s == null ? def : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(s.Value);
        }

        public void SaveSetting<T>(string key, T value)
        {
            Store.SaveObject(new Setting { Id = IdOf(key), Value = TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value) });
        }
    }
}
