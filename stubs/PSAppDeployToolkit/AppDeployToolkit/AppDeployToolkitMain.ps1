<#
.SYNOPSIS
	Stand-in for the toolkit's main script, written for this project from what the program parses
	and runs (see README.md): a few documented functions, the environment variables and the
	version. Dot-sourced by Deploy-Application.ps1; the log goes to the configured log folder.
#>

##*=============================================
##* VARIABLE DECLARATION
##*=============================================

## Variables: Script Info
[string]$appDeployToolkitName = 'PSAppDeployToolkit'
[version]$appDeployMainScriptVersion = [version]'3.8.4'

## Variables: Environment Variables
[string]$envComputerName = [Environment]::MachineName
[string]$envUserName = [Environment]::UserName
[string]$envTemp = [IO.Path]::GetTempPath()
[string]$envWinDir = $env:WINDIR
[string]$envProgramFiles = $env:ProgramFiles
[string]$envProgramData = $env:ProgramData
[string]$envSystemDrive = $env:SystemDrive

## Variables: Toolkit
[string]$scriptRoot = Split-Path -Parent $MyInvocation.MyCommand.Definition
[xml]$xmlConfig = Get-Content -LiteralPath (Join-Path -Path $scriptRoot -ChildPath 'AppDeployToolkitConfig.xml')
[string]$configToolkitLogDir = $ExecutionContext.InvokeCommand.ExpandString($xmlConfig.AppDeployToolkit_Config.Toolkit_Options.Toolkit_LogPath)
[string]$installName = (($appVendor, $appName, $appVersion, $appArch, $appLang, $appRevision) -join '_') -replace ' ', '' -replace '_+', '_'
[string]$logName = "$($installName)_$($appDeployToolkitName)_$($deploymentType).log" -replace '_+', '_'
If (-not $dirFiles) { [string]$dirFiles = Join-Path -Path (Split-Path -Parent $scriptRoot) -ChildPath 'Files' }
If (-not $dirSupportFiles) { [string]$dirSupportFiles = Join-Path -Path (Split-Path -Parent $scriptRoot) -ChildPath 'SupportFiles' }

##*=============================================
##* FUNCTION LISTINGS
##*=============================================

Function Write-Log {
<#
.SYNOPSIS
	Writes a message to the deployment log.
.DESCRIPTION
	Appends one line with the time, the source, the severity and the message to the log file of this deployment.
.PARAMETER Message
	The message to write.
.PARAMETER Severity
	1 for information, 2 for a warning, 3 for an error.
.PARAMETER Source
	The name of what wrote the message.
.EXAMPLE
	Write-Log -Message 'Installing the application' -Source 'Deploy-Application' -Severity 1
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)]
		[AllowEmptyString()]
		[string]$Message,
		[Parameter(Mandatory=$false)]
		[ValidateSet('1','2','3')]
		[int16]$Severity = 1,
		[Parameter(Mandatory=$false)]
		[string]$Source = 'Deploy-Application'
	)
	If (-not (Test-Path -LiteralPath $configToolkitLogDir -PathType 'Container')) {
		$null = New-Item -Path $configToolkitLogDir -Type 'Directory' -Force
	}
	[string]$line = "[$(Get-Date -Format 'yyyy-MM-dd HH:mm:ss')] [$installPhase] [$Source] [$Severity] :: $Message"
	Add-Content -LiteralPath (Join-Path -Path $configToolkitLogDir -ChildPath $logName) -Value $line -Encoding UTF8
}

Function Exit-Script {
<#
.SYNOPSIS
	Ends the deployment with an exit code.
.DESCRIPTION
	Writes the result of the deployment to the log and exits the script with the exit code.
.PARAMETER ExitCode
	The exit code the script ends with. 0 means success.
.EXAMPLE
	Exit-Script -ExitCode 1618
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$false)]
		[int32]$ExitCode = 0
	)
	If ($ExitCode -eq 0) { Write-Log -Message "$installName $deploymentType completed with exit code [$ExitCode]." -Source 'Exit-Script' }
	Else { Write-Log -Message "$installName $deploymentType failed with exit code [$ExitCode]." -Source 'Exit-Script' -Severity 3 }
	Exit $ExitCode
}

Function Show-InstallationWelcome {
<#
.SYNOPSIS
	Tells the user the deployment starts.
.DESCRIPTION
	Logs the start of the deployment and the applications to close; this stand-in shows no window.
.PARAMETER CloseApps
	Comma separated names of processes that should be closed, without the .exe ending.
.EXAMPLE
	Show-InstallationWelcome -CloseApps 'iexplore,winword'
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$false)]
		[string]$CloseApps = ''
	)
	Write-Log -Message "Starting $deploymentType of $installName in $DeployMode mode." -Source 'Show-InstallationWelcome'
	If ($CloseApps) { Write-Log -Message "Applications to close: $CloseApps" -Source 'Show-InstallationWelcome' }
}

Function Execute-Process {
<#
.SYNOPSIS
	Runs a program and waits for it.
.DESCRIPTION
	Starts the program with its arguments, waits for it to end and fails the deployment on an exit code that is not ignored.
.PARAMETER Path
	Path to the program. A relative path is looked up in the Files folder of the package.
.PARAMETER Parameters
	Arguments passed to the program.
.PARAMETER WindowStyle
	Style of the program's window.
.PARAMETER IgnoreExitCodes
	Comma separated exit codes that count as success.
.EXAMPLE
	Execute-Process -Path 'setup.exe' -Parameters '/S'
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)]
		[ValidateNotNullorEmpty()]
		[string]$Path,
		[Parameter(Mandatory=$false)]
		[string]$Parameters = '',
		[Parameter(Mandatory=$false)]
		[ValidateSet('Normal','Hidden','Maximized','Minimized')]
		[string]$WindowStyle = 'Normal',
		[Parameter(Mandatory=$false)]
		[string]$IgnoreExitCodes = ''
	)
	If (-not [IO.Path]::IsPathRooted($Path) -and (Test-Path -LiteralPath (Join-Path -Path $dirFiles -ChildPath $Path))) {
		$Path = Join-Path -Path $dirFiles -ChildPath $Path
	}
	Write-Log -Message "Executing [$Path $Parameters]..." -Source 'Execute-Process'
	$startInfo = New-Object -TypeName 'System.Diagnostics.ProcessStartInfo' -ArgumentList $Path, $Parameters
	$startInfo.UseShellExecute = $false
	$process = [Diagnostics.Process]::Start($startInfo)
	$process.WaitForExit()
	[int32]$returnCode = $process.ExitCode
	If (($returnCode -ne 0) -and (($IgnoreExitCodes -split ',') -notcontains "$returnCode")) {
		Write-Log -Message "Execution failed with exit code [$returnCode]." -Source 'Execute-Process' -Severity 3
		Exit-Script -ExitCode $returnCode
	}
	Write-Log -Message "Execution completed with exit code [$returnCode]." -Source 'Execute-Process'
}

Function Copy-File {
<#
.SYNOPSIS
	Copies a file or a folder.
.DESCRIPTION
	Copies the file or folder to the destination, creating the destination folder when it is missing.
.PARAMETER Path
	Path of the file or folder to copy.
.PARAMETER Destination
	Folder to copy to.
.PARAMETER Recurse
	Copies the content of folders as well.
.EXAMPLE
	Copy-File -Path "$dirSupportFiles\MyApp.ini" -Destination "$envWinDir\MyApp.ini"
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)]
		[ValidateNotNullorEmpty()]
		[string]$Path,
		[Parameter(Mandatory=$true)]
		[ValidateNotNullorEmpty()]
		[string]$Destination,
		[Parameter(Mandatory=$false)]
		[switch]$Recurse = $false
	)
	If (-not (Test-Path -LiteralPath $Destination -PathType 'Container') -and $Destination.EndsWith('\')) {
		$null = New-Item -Path $Destination -Type 'Directory' -Force
	}
	Copy-Item -Path $Path -Destination $Destination -Force -Recurse:$Recurse
	Write-Log -Message "Copied [$Path] to [$Destination]." -Source 'Copy-File'
}

Function Remove-File {
<#
.SYNOPSIS
	Removes a file or a folder.
.DESCRIPTION
	Removes the file or folder when it exists; a missing one is only logged.
.PARAMETER Path
	Path of the file or folder to remove.
.PARAMETER Recurse
	Removes the content of folders as well.
.EXAMPLE
	Remove-File -Path 'C:\Windows\Downloaded Program Files\Temp.inf'
#>
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)]
		[ValidateNotNullorEmpty()]
		[string]$Path,
		[Parameter(Mandatory=$false)]
		[switch]$Recurse = $false
	)
	If (Test-Path -Path $Path) {
		Remove-Item -Path $Path -Force -Recurse:$Recurse
		Write-Log -Message "Removed [$Path]." -Source 'Remove-File'
	}
	Else { Write-Log -Message "[$Path] does not exist." -Source 'Remove-File' -Severity 2 }
}
