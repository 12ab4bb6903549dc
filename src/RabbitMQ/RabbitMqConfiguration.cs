/*
 * Holds RabbitMQ connection settings as process-wide static properties. The string settings throw
 * when read while unset or whitespace, so a missing value surfaces on first use rather than when
 * it is assigned. The numeric settings fall back to a default whenever they hold zero or a
 * negative number.
 */
using System;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Konfiguracja RabbitMQ CS_RMQ
    /// </summary>
    public class RabbitMqConfiguration
    {
        #region Parametry serwera

        private static string _routingKey;

        /// <summary>
        /// Nazwa klucza
        /// </summary>
        public static string RoutingKey
        {
            // Every string getter here follows this pattern: it throws for null, empty or
            // whitespace-only values and otherwise returns the stored value unchanged.
            get
            {
                if (String.IsNullOrWhiteSpace(_routingKey))
                {
                    throw new Exception("Nie podano RoutingKey");
                }
                return _routingKey;
            }
            set { _routingKey = value; }
        }

        private static string _hostName;

        public static string HostName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_hostName))
                {
                    throw new Exception("Nie podano HostName");
                }
                return _hostName;
            }
            set { _hostName = value; }
        }


        private static string _userName;

        public static string Password
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_password))
                {
                    throw new Exception("Nie podano Password");
                }
                return _password;
            }
            set { _password = value; }
        }
        private static string _password;

        public static string UserName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_userName))
                {
                    throw new Exception("Nie podano UserName");
                }
                return _userName;
            }
            set { _userName = value; }
        }

        private static string _exchange;

        public static string Exchange
        {
            get
            {
                if (String.IsNullOrWhiteSpace(_exchange))
                {
                    throw new Exception("Nie podano Exchange");
                }
                return _exchange;
            }
            set { _exchange = value; }
        }


        private static int _port;

        /// <summary>
        /// Port
        /// </summary>
        public static int Port
        {
            get
            {
                // Zero or a negative value is replaced with 5672 and stored, so setting 0 later
                // returns it to the default on the next read.
                if (_port <= 0)
                {
                    _port = 5672;
                }
                return _port;
            }
            set { _port = value; }
        }


        private static int _requestedConnectionTimeout;

        public static int RequestedConnectionTimeout
        {
            get
            {
                if (_requestedConnectionTimeout <= 0)
                {
                    // Like Port, a non-positive value is overwritten with this default on read;
                    // the value is only returned, and nothing here converts or checks its unit.
                    _requestedConnectionTimeout = 20000000;

                }
                return _requestedConnectionTimeout;
            }
            set { _requestedConnectionTimeout = value; }
        }
        #endregion

    }
}
