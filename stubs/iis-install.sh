#!/bin/sh
# Stand-in for IIS's setup: writes the registry values it leaves (iis_inetmgr = 1, W3SVC's
# MajorVersion = 10) into Mono's registry, which MONO_REGISTRY_PATH may relocate.
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\Oc Manager\Subcomponents", "iis_inetmgr", 1);
Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\W3SVC\Parameters", "MajorVersion", 10);'
