// Stand-in for the Helpshift SDK (in-app customer support, Android here): keeps what it is given and
// shows nothing.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static HelpshiftSdk _instance;

        public static HelpshiftSdk getInstance() => _instance ??= new HelpshiftSdk();

        public bool Installed { get; private set; }
        public HelpshiftUser User { get; private set; }

        /// <summary>
        /// All four arguments are ignored and nothing is checked; the Helpshift SDK configures
        /// itself from them.
        /// </summary>
        public void install(string apiKey, string domain, string appId, Dictionary<string, object> config)
        {
            Installed = true;
        }

        public void showFAQs() { }
        public void showConversation() { }
        public void login(HelpshiftUser user) { User = user; }
        public void logout() { User = null; }
    }

    public class HelpshiftUser
    {
        public readonly string identifier;
        public readonly string email;
        public readonly string name;

        HelpshiftUser(string identifier, string email, string name)
        {
            this.identifier = identifier;
            this.email = email;
            this.name = name;
        }

        public class Builder
        {
            readonly string _identifier, _email;
            string _name;

            public Builder(string identifier, string email)
            {
                _identifier = identifier;
                _email = email;
            }

            public Builder setName(string name)
            {
                _name = name;
                return this;
            }

            public HelpshiftUser build() => new HelpshiftUser(_identifier, _email, _name);
        }
    }
}
