/*
 * Stand-in for the directory's sign-in check (Mono has no System.DirectoryServices.AccountManagement):
 * ValidateCredentials checks a user name and password against the accounts in the file that the
 * DirectoryAccounts appSetting names, one "name:password" a line.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public bool ValidateCredentials(string userName, string password)
        {
            return File.ReadLines(ConfigurationManager.AppSettings["DirectoryAccounts"])
                .Contains(userName + ":" + password);
        }

        public void Dispose()
        {
        }
    }
}
