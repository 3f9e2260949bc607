/*
 * A game server entry read from JSON under camelCase names, raising PropertyChanged for bindings.
 * Each setter returns early on an equal value, so reassigning the same login address, port, name
 * or count raises no event.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace GALSATIX.Launcher.Lib;

public class ServerStatus : INotifyPropertyChanged
{
    /// <summary>
    /// Null until assigned; default! only quiets nullable warnings, so entries missing the name or
    /// address keep null.
    /// </summary>
    private string _loginIp = default!;
    private int _loginPort;
    private string _serverName = default!;
    private int _count;

    [JsonPropertyName("loginIp")]
    public string LoginIp
    {
        get => _loginIp;
        set
        {
            if (value == _loginIp)
            {
                return;
            }

            _loginIp = value;
            OnPropertyChanged();
        }
    }

    [JsonPropertyName("loginPort")]
    public int LoginPort
    {
        get => _loginPort;
        set
        {
            if (value == _loginPort)
            {
                return;
            }

            _loginPort = value;
            OnPropertyChanged();
        }
    }

    [JsonPropertyName("serverName")]
    public string ServerName
    {
        get => _serverName;
        set
        {
            if (value == _serverName)
            {
                return;
            }

            _serverName = value;
            OnPropertyChanged();
        }
    }

    [JsonPropertyName("count")]
    public int Count
    {
        get => _count;
        set
        {
            if (value == _count)
            {
                return;
            }

            _count = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling setter's property name, such as "Count".
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
