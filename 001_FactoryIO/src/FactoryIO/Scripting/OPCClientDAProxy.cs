using UnityEngine;



namespace FactoryIO.Scripting
{
	public class OPCClientDAProxy : DriverBaseProxy
	{
		private OPCClientDriver _driver;

		internal OPCClientDAProxy(OPCClientDriver driver) : base(driver)
		{
			this._driver = driver;
		}

		public string ua_application_name
		{
			get
			{
				return this._driver.UAClient.ApplicationName;
			}
		}

        public string ua_session_name
        {
            get
            {
                return this._driver.UAClient.SessionName;
            }
            set
            {
                this._driver.UAClient.SessionName = value;
            }
        }

		public int ua_session_timeout
		{
			get
			{
				return this._driver.UAClient.SessionTimeout;
			}
			set
			{
				this._driver.UAClient.SessionTimeout = value;
			}
		}

		public int ua_operation_timeout
		{
			get
			{
				return this._driver.UAClient.OperationTimeout;
			}
			set
			{
				this._driver.UAClient.OperationTimeout = value;
			}
		}

		public int ua_disconnect_timeout
		{
			get
			{
				return this._driver.UAClient.DisconnectTimeout;
			}
			set
			{
				this._driver.UAClient.DisconnectTimeout = value;
			}
		}

		public int ua_reconnect_timeout
		{
			get
			{
				return this._driver.UAClient.ReconnectTimeout;
			}
			set
			{
				this._driver.UAClient.ReconnectTimeout = value;
			}
		}

		public string ua_cert_app_path
		{
			get
			{
				return this._driver.UAClient.AppCertificatesPath;
			}
			set
			{
				this._driver.UAClient.AppCertificatesPath = value;
			}
		}

		public string ua_cert_rejected_path
		{
			get
			{
				return this._driver.UAClient.RejectedCertificatesPath;
			}
			set
			{
				this._driver.UAClient.RejectedCertificatesPath = value;
			}
		}

		public string ua_cert_trusted_issuer_path
		{
			get
			{
				return this._driver.UAClient.TrustedIssuerCertificatesPath;
			}
			set
			{
				this._driver.UAClient.TrustedIssuerCertificatesPath = value;
			}
		}

		public string ua_cert_trusted_peer_path
		{
			get
			{
				return this._driver.UAClient.TrustedPeerCertificatesPath;
			}
			set
			{
				this._driver.UAClient.TrustedPeerCertificatesPath = value;
			}
		}

		public string ua_cert_path
		{
			get
			{
				return this._driver.UAClient.CertificatePath;
			}
			set
			{
				this._driver.UAClient.CertificatePath = value;
			}
		}

		public string ua_username
		{
			get
			{
				return this._driver.UAClient.Username;
			}
			set
			{
				this._driver.UAClient.Username = value;
			}
		}

		public string ua_password
		{
			get
			{
				return this._driver.UAClient.Password;
			}
			set
			{
				this._driver.UAClient.Password = value;
			}
		}

		public string ua_user_identity_cert_path
		{
			get
			{
				return this._driver.UAClient.UserIdentityCertificatePath;
			}
			set
			{
				this._driver.UAClient.UserIdentityCertificatePath = value;
			}
		}
	}
}
