/*
 * Holds a Windows account name and password and checks them against the local machine's account
 * store through a machine-scoped PrincipalContext.
 */
using System.DirectoryServices.AccountManagement;

namespace Quabevia.Licensing.Platform.Windows
{
	public class WindowsUser
	{
		public string Username { get; }
		public string Password { get; }

		public WindowsUser(string username, string password)
		{
			Username = username;
			Password = password;
		}

		public bool HasValidCredentials()
		{
			using (var pc = new PrincipalContext(ContextType.Machine))
			{
				return pc.ValidateCredentials(Username, Password);
			}
		}
	}
}
