/*
 * Holds one saved NVR connection entry: display name, address, ports, user, application language
 * and the password in encrypted and plain forms, each behind a plain get/set property. Two
 * constructors fill it. Both fall back to the address when the name is null or empty. The one that
 * also takes an SSL port turns SSL on when the regular port is -1.
 */
namespace Window_Main_Control
{
    class NvrHistory
    {
        private string _nvrName;
        private string _nvrAddr;
        private string _nvrUser;
        private string _nvrPassEncrpyted;
        /// <summary>
        /// Neither constructor sets this, so it stays null until nvrpassPlain is assigned.
        /// </summary>
        private string _nvrPassPlain;
        private int _nvrPort;
        private string _appLang;

        private int _nvrsslPort;
        /// <summary>
        /// Used as a 0/1 flag. It stays 0 unless the seven-argument constructor sees a port of -1.
        /// </summary>
        private int _useSSL;

        public string nvrName
        {
            get { return _nvrName; }
            set { _nvrName = value; }
        }
        public string nvrAddr
        {
            get { return _nvrAddr; }
            set { _nvrAddr = value; }
        }

        public string nvrUser
        {
            get { return _nvrUser; }
            set { _nvrUser = value; }
        }

        public string nvrPassEncrypted
        {
            get { return _nvrPassEncrpyted; }
            set { _nvrPassEncrpyted = value; }
        }
        public string nvrpassPlain
        {
            get { return _nvrPassPlain; }
            set { _nvrPassPlain = value; }
        }

        public string appLang
        {
            get { return _appLang; }
            set { _appLang = value; }
        }

        public int nvrPort
        {
            get { return _nvrPort; }
            set { _nvrPort = value; }
        }
        public int nvrSSLPort
        {
            get { return _nvrsslPort; }
            set { _nvrsslPort = value; }
        }
        public int useSSL
        {
            get { return _useSSL; }
            set { _useSSL = value; }
        }

        /// <summary>
        /// Leaves nvrSSLPort and useSSL at 0. For example, a name of "" with address "cam-host"
        /// gives nvrName "cam-host".
        /// </summary>
        public NvrHistory(string nvr_name, string nvr_addr, int nvr_port, string nvr_user, string app_lang, string enc_pass)
        {
            _nvrName = nvr_name;
            _nvrAddr = nvr_addr;
            _nvrPort = nvr_port;
            _nvrUser = nvr_user;
            _appLang = app_lang;
            _nvrPassEncrpyted = enc_pass;
            // nvr_name 항목이 빈칸이면 addr 로 표시
            if (string.IsNullOrEmpty(_nvrName))
            {
                _nvrName = nvr_addr;
            }
        }
        public NvrHistory(string nvr_name, string nvr_addr, int nvr_port, int nvr_sslport, string nvr_user, string app_lang, string enc_pass)
        {
            _nvrName = nvr_name;
            _nvrAddr = nvr_addr;
            _nvrPort = nvr_port;
            _nvrsslPort = nvr_sslport;
            _nvrUser = nvr_user;
            _appLang = app_lang;
            _nvrPassEncrpyted = enc_pass;
            // nvr_name 항목이 빈칸이면 addr 로 표시
            if (string.IsNullOrEmpty(_nvrName))
            {
                _nvrName = nvr_addr;
            }

            // Reads _nvrPort through the property, so this check must come after that field is
            // assigned. The port stays -1, and nvrSSLPort keeps the value passed in.
            if (nvrPort == -1)
            {
                // old history
                // SSL 사용 하도록
                _useSSL = 1;
            }
        }
    }
}
