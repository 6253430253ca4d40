<#
.SYNOPSIS
	Stand-in for the toolkit's deployment script template, written for this project from what the
	program reads and runs (see README.md). It runs the sections of the chosen deployment type.
.PARAMETER DeploymentType
	Install or Uninstall. Default is Install.
.PARAMETER DeployMode
	Interactive, Silent or NonInteractive. Default is Interactive.
.EXAMPLE
	powershell.exe -File "Deploy-Application.ps1" -DeploymentType Uninstall -DeployMode Silent
#>
[CmdletBinding()]
Param (
	[Parameter(Mandatory=$false)]
	[ValidateSet('Install','Uninstall')]
	[string]$DeploymentType = 'Install',
	[Parameter(Mandatory=$false)]
	[ValidateSet('Interactive','Silent','NonInteractive')]
	[string]$DeployMode = 'Interactive'
)

Try {
	##*===============================================
	##* VARIABLE DECLARATION
	##*===============================================
	## Variables: Application
	[string]$appVendor = ''
	[string]$appName = ''
	[string]$appVersion = ''
	[string]$appArch = ''
	[string]$appLang = 'EN'
	[string]$appRevision = '01'
	[string]$appScriptVersion = '1.0.0'
	[string]$appScriptDate = '01/01/2026'
	[string]$appScriptAuthor = '<author name>'
	##*===============================================

	## Variables: Script
	[string]$deployAppScriptFriendlyName = 'Deploy Application'
	[int32]$mainExitCode = 0

	## Dot source the toolkit's functions and variables
	[string]$scriptDirectory = Split-Path -Parent $MyInvocation.MyCommand.Definition
	. (Join-Path -Path (Join-Path -Path $scriptDirectory -ChildPath 'AppDeployToolkit') -ChildPath 'AppDeployToolkitMain.ps1')

	##*===============================================
	##* END VARIABLE DECLARATION
	##*===============================================

	If ($deploymentType -ine 'Uninstall') {
		##*===============================================
		##* PRE-INSTALLATION
		##*===============================================
		[string]$installPhase = 'Pre-Installation'

		Show-InstallationWelcome

		##*===============================================
		##* INSTALLATION
		##*===============================================
		[string]$installPhase = 'Installation'

		##*===============================================
		##* POST-INSTALLATION
		##*===============================================
		[string]$installPhase = 'Post-Installation'

	}
	ElseIf ($deploymentType -ieq 'Uninstall')
	{
		##*===============================================
		##* PRE-UNINSTALLATION
		##*===============================================
		[string]$installPhase = 'Pre-Uninstallation'

		Show-InstallationWelcome

		##*===============================================
		##* UNINSTALLATION
		##*===============================================
		[string]$installPhase = 'Uninstallation'

		##*===============================================
		##* POST-UNINSTALLATION
		##*===============================================
		[string]$installPhase = 'Post-Uninstallation'

	}

	##*===============================================
	##* END SCRIPT BODY
	##*===============================================

	Exit-Script -ExitCode $mainExitCode
}
Catch {
	[int32]$mainExitCode = 60001
	Write-Log -Message "$($_.Exception.Message)" -Severity 3 -Source $deployAppScriptFriendlyName
	Exit-Script -ExitCode $mainExitCode
}
