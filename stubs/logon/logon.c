/* logon: stand-in for the Windows logon (advapi32.dll's LogonUser, kernel32.dll's CloseHandle),
 * which doesn't exist here. Built into libadvapi32.so and libkernel32.so beside CSP.dll, where Mono
 * looks for those dlls. LogonUser accepts only the account CSP's Web.config names
 * (ImpersonaDomainName/UserName/Password: CSP\csp-files, password csp-files), else fails with
 * ERROR_LOGON_FAILURE; its token is this process's own uid, which Mono's WindowsIdentity takes. */
#include <errno.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

#define ERROR_LOGON_FAILURE 1326

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
	if (user && domain && password && !strcmp(user, "csp-files") && !strcmp(domain, "CSP") && !strcmp(password, "csp-files")) {
		*token = getuid();
		return 1;
	}
	*token = 0;
	errno = ERROR_LOGON_FAILURE;
	return 0;
}

int CloseHandle(intptr_t handle)
{
	return 1;
}
