// Stand-in for the host platform (Meldevia365): its managers, and plain implementations that
// the example host registers. Settings come from the config file's appSettings:
// "CurrentPrincipalId", "Principal:<id>" = "loginName|displayName|email", "CurrentUserRoles".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Meldevia365.BLL.Objects;

namespace Meldevia365.BLL.Managers
{
    public interface ILogger
    {
        void Info(string message, object data);
        void Error(string message, Exception exception, object data);
    }

    public interface IAppSettingsManager
    {
        string GetAppSetting(string name);
    }

    public interface IPrincipalManager
    {
        MeldeviaPrincipal GetCurrentPrincipal();
        MeldeviaPrincipal GetPrincipalById(int id);
        IEnumerable<MeldeviaPrincipal> GetPrincipalByIds(IEnumerable<int> ids);
    }

    public interface IRightsManager
    {
        bool IsCurrentUserInAnyMeldeviaRole(params MeldeviaRole[] roles);
    }

    public class ConsoleLogger : ILogger
    {
        public void Info(string message, object data)
        {
            Console.WriteLine($"INFO {message}");
        }

        public void Error(string message, Exception exception, object data)
        {
            Console.WriteLine($"ERROR {message}: {exception.Message}");
        }
    }

    public class ConfigAppSettingsManager : IAppSettingsManager
    {
        public string GetAppSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }

    public class SettingsPrincipalManager : IPrincipalManager
    {
        private readonly IAppSettingsManager _settings;

        public SettingsPrincipalManager(IAppSettingsManager settings)
        {
            _settings = settings;
        }

        public MeldeviaPrincipal GetCurrentPrincipal()
        {
            return GetPrincipalById(int.Parse(_settings.GetAppSetting("CurrentPrincipalId")));
        }

        public MeldeviaPrincipal GetPrincipalById(int id)
        {
            var parts = _settings.GetAppSetting("Principal:" + id)?.Split('|');
            if (parts == null || parts.Length < 3)
                return null;
            return new MeldeviaPrincipal { PrincipalID = id, LoginName = parts[0], DisplayName = parts[1], Email = parts[2] };
        }

        public IEnumerable<MeldeviaPrincipal> GetPrincipalByIds(IEnumerable<int> ids)
        {
            return ids.Distinct().Select(GetPrincipalById).Where(x => x != null).ToList();
        }
    }

    public class SettingsRightsManager : IRightsManager
    {
        private readonly IAppSettingsManager _settings;

        public SettingsRightsManager(IAppSettingsManager settings)
        {
            _settings = settings;
        }

        public bool IsCurrentUserInAnyMeldeviaRole(params MeldeviaRole[] roles)
        {
            var held = (_settings.GetAppSetting("CurrentUserRoles") ?? "").Split(',').Select(x => x.Trim());
            return roles.Any(role => held.Contains(role.ToString()));
        }
    }
}
