using System;
using System.IO;
using System.Windows.Forms;

namespace torvolin.common.toolkit
{
/// <summary>
/// Keeps each value in its own file under dir, named by the key. Keys must therefore be valid file
/// names and unique across all types.
/// </summary>
public class LocalStore
{
    readonly string dir;

    public LocalStore(string dir)
    {
        this.dir = dir;
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(dir);
    }

    #region Local Store
    /// <summary>
    /// 创建存储，字符串数据。 Create a store with a string data.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储字符串数据的键值对。 A key-value pair that stores a string data.</returns>
    public ObservableField<string> CreateString(string key, string defaultValue)
    {
        // The default is not written to disk; a file appears only after the first PostValue. Every
        // PostValue rewrites the file, even when the value is unchanged.
        var field = new ObservableField<string>(GetString(key, defaultValue));
        field.ObserveForever((string s) => { SetString(key, s); });
        return field;
    }
    /// <summary>
    /// 创建存储，布尔值数据。 Create a store with a bool data.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储布尔值数据的键值对。 A key-value pair that stores a bool data.</returns>
    public ObservableField<bool> CreateBool(string key, bool defaultValue)
    {
        var field = new ObservableField<bool>(GetBool(key, defaultValue));
        field.ObserveForever((bool b) => { SetBool(key, b); });
        return field;
    }
    /// <summary>
    /// 创建存储，32位整形数据。Create a store with a int data.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储32位整形数据的键值对。 A key-value pair that stores a int data.</returns>
    public ObservableField<int> CreateInt(string key, int defaultValue)
    {
        var field = new ObservableField<int>(GetInt(key, defaultValue));
        field.ObserveForever((int i) => { SetInt(key, i); });
        return field;
    }
    /// <summary>
    /// 创建存储，64位整形数据。Create a store with a long data.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储64位整形数据的键值对。 A key-value pair that stores a long data.</returns>
    public ObservableField<long> CreateLong(string key, long defaultValue)
    {
        var field = new ObservableField<long>(GetLong(key, defaultValue));
        field.ObserveForever((long l) => { SetLong(key, l); });
        return field;
    }
    /// <summary>
    /// 创建存储，日期时间数据。Create a store with a datetime data.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储日期时间数据的键值对。 A key-value pair that stores a datetime data.</returns>
    public ObservableField<DateTime> CreateDateTime(string key, DateTime defaultValue)
    {
        var field = new ObservableField<DateTime>(GetDateTime(key, defaultValue));
        field.ObserveForever((DateTime d) => { SetDateTime(key, d); });
        return field;
    }
    #endregion

    #region Secret Store
    /// <summary>
    /// 创建存储，字符串数据，加密文本。Create a store with a string data and secret content.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储字符串数据，加密文本的键值对。 A key-value pair that stores a string data and secret content.</returns>
    public ObservableField<string> CreateStringSecret(string key, string defaultValue)
    {
        // Same pattern as CreateString, but the file holds CryptoX output rather than plain text.
        var field = new ObservableField<string>(GetStringSecret(key, defaultValue));
        field.ObserveForever((string s) => { SetStringSecret(key, s); });
        return field;
    }
    /// <summary>
    /// 创建存储，布尔值数据，加密文本。Create a store with a bool data and secret content.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储布尔值数据，加密文本的键值对。 A key-value pair that stores a bool data and secret content.</returns>
    public ObservableField<bool> CreateBoolSecret(string key, bool defaultValue)
    {
        var field = new ObservableField<bool>(GetBoolSecret(key, defaultValue));
        field.ObserveForever((bool b) => { SetBoolSecret(key, b); });
        return field;
    }
    /// <summary>
    /// 创建存储，32位整形数据，加密文本。Create a store with a int data and secret content.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储32位整形数据，加密文本的键值对。 A key-value pair that stores a int data and secret content.</returns>
    public ObservableField<int> CreateIntSecret(string key, int defaultValue)
    {
        var field = new ObservableField<int>(GetIntSecret(key, defaultValue));
        field.ObserveForever((int i) => { SetIntSecret(key, i); });
        return field;
    }
    /// <summary>
    /// 创建存储，64位整形数据，加密文本。Create a store with a long data and secret content.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储64位整形数据，加密文本的键值对。 A key-value pair that stores a long data and secret content.</returns>
    public ObservableField<long> CreateLongSecret(string key, long defaultValue)
    {
        var field = new ObservableField<long>(GetLongSecret(key, defaultValue));
        field.ObserveForever((long l) => { SetLongSecret(key, l); });
        return field;
    }
    /// <summary>
    /// 创建存储，日期时间数据，加密文本。Create a store with a datetime data and secret content.
    /// </summary>
    /// <param name="key">存储项的关键，全能唯一。 Store item key, which is unique.</param>
    /// <param name="defaultValue">存储项不存在时返回的默认值。 The default value that is returned when the Store item key doesn't exist.</param>
    /// <returns>存储日期时间数据，加密文本的键值对。 A key-value pair that stores a datetime data and secret content.</returns>
    public ObservableField<DateTime> CreateDateTimeSecret(string key, DateTime defaultValue)
    {
        var field = new ObservableField<DateTime>(GetDateTimeSecret(key, defaultValue));
        field.ObserveForever((DateTime d) => { SetDateTimeSecret(key, d); });
        return field;
    }

    #endregion

    #region Methods
    public void SetString(string key, string value)
    {
        // Overwrites the whole file. A write exception propagates out of PostValue, and observers
        // registered later do not run.
        File.WriteAllText(Path.Combine(dir, key), value);
    }
    
    public string GetString(string key, string defaultValue = "")
    {
        var value = FileX.TryReadAllText(Path.Combine(dir, key));
        // A missing file and an empty file both yield defaultValue, so a stored "" reads back as
        // the default.
        return string.IsNullOrEmpty(value) ? defaultValue : value;
    }

    public void SetBool(string key, bool value)
    {
        // bool.ToString writes "True" or "False", which GetBool matches.
        File.WriteAllText(Path.Combine(dir, key), value.ToString());
    }
    
    public bool GetBool(string key, bool defaultValue = false)
    {
        // Only the exact text "True" counts as true. "true" or any other content reads false, even
        // when defaultValue is true.
        return GetString(key, defaultValue.ToString()) == "True";
    }

    public void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }
    
    public int GetInt(string key, int defaultValue = 0)
    {
        try
        {
            // The default goes through the same parse, so a missing key returns defaultValue. Bad
            // content is caught and logged to the console.
            return int.Parse(GetString(key, defaultValue.ToString()));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }

    public void SetLong(string key, long value)
    {
        SetString(key, value.ToString());
    }
    
    public long GetLong(string key, long defaultValue = 0)
    {
        try
        {
            return long.Parse(GetString(key, defaultValue.ToString()));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }

    public void SetDateTime(string key, DateTime value)
    {
        // Stores only Ticks, so DateTimeKind is dropped; a UTC value reads back as Unspecified.
        SetLong(key, value.Ticks);
    }
    
    public DateTime GetDateTime(string key, DateTime? defaultValue = null)
    {
        // A null default means DateTime.MinValue, whose Ticks are 0.
        defaultValue ??= DateTime.MinValue;
        var ticks = GetLong(key, defaultValue.Value.Ticks);
        return new DateTime(ticks);
    }

    public void SetStringSecret(string key, string secret)
    {
        // The file holds raw encrypted bytes, not text, so the plain getters cannot read secret
        // keys.
        File.WriteAllBytes(Path.Combine(dir, key), CryptoX.EncryptAesDefault(secret));
    }
    
    public string GetStringSecret(string key, string defaultValue = "")
    {
        var bytes = FileX.TryReadAllBytes(Path.Combine(dir, key));
        // A missing or empty file returns defaultValue as is, without decryption.
        if (bytes == null || bytes.Length == 0) return defaultValue;
        return CryptoX.DecryptAesDefault(bytes);
    }
    
    public void SetIntSecret(string key, int value)
    {
        SetStringSecret(key, value.ToString());
    }
    
    public int GetIntSecret(string key, int defaultValue)
    {
        try
        {
            // A missing key parses the default's own text. Any failure, including a bad parse,
            // returns defaultValue.
            return int.Parse(GetStringSecret(key, defaultValue.ToString()));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }

    public void SetBoolSecret(string key, bool value)
    {
        SetStringSecret(key, value.ToString());
    }
    
    public bool GetBoolSecret(string key, bool defaultValue)
    {
        try
        {
            // bool.Parse ignores case and surrounding whitespace, unlike the exact match in
            // GetBool.
            return bool.Parse(GetStringSecret(key, defaultValue.ToString()));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }

    public void SetLongSecret(string key, long value)
    {
        SetStringSecret(key, value.ToString());
    }
    
    public long GetLongSecret(string key, long defaultValue)
    {
        try
        {
            return long.Parse(GetStringSecret(key, defaultValue.ToString()));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }

    public void SetDateTimeSecret(string key, DateTime value)
    {
        // Stores Ticks as text, so DateTimeKind is dropped, as in SetDateTime.
        SetStringSecret(key, value.Ticks.ToString());
    }
    
    public DateTime GetDateTimeSecret(string key, DateTime defaultValue)
    {
        try
        {
            return new DateTime(long.Parse(GetStringSecret(key, defaultValue.ToString())));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return defaultValue;
        }
    }
    #endregion
}
}
