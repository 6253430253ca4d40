<#
.SYNOPSIS
	Imports a toolkit package into SCCM as an application with a script deployment type.
.DESCRIPTION
	Copies the package folder to the content share, connects to the site and creates the application (named
	after the package folder, publisher and version read from its Deploy-Application.ps1) with a script
	deployment type that installs and uninstalls through Deploy-Application.exe and detects the application
	with the given PowerShell code. Uses the site's ConfigurationManager module.
#>
Param (
	[Parameter(Mandatory=$true)][string]$PackagePath,
	[Parameter(Mandatory=$true)][string]$DetectionCode,
	[string]$Account = '',
	[string]$Password = '',
	[Parameter(Mandatory=$true)][string]$SccmServer,
	[Parameter(Mandatory=$true)][string]$SiteCode,
	[Parameter(Mandatory=$true)][string]$SccmContentPath
)
$ErrorActionPreference = 'Stop'

$packageName = Split-Path -Path $PackagePath -Leaf
$deployScript = Get-Content -LiteralPath (Join-Path -Path $PackagePath -ChildPath 'Deploy-Application.ps1') -Raw
function Get-AppVariable([string]$Name) {
	if ($deployScript -match "\`$$Name\s*=\s*['""]([^'""]*)['""]") { return $Matches[1] } else { return '' }
}

$credential = $null
if ($Account) {
	$credential = New-Object -TypeName System.Management.Automation.PSCredential -ArgumentList $Account, (ConvertTo-SecureString -String $Password -AsPlainText -Force)
	if (-not (Get-PSDrive -Name 'SccmContentShare' -ErrorAction SilentlyContinue)) {
		$null = New-PSDrive -Name 'SccmContentShare' -PSProvider FileSystem -Root $SccmContentPath -Credential $credential
	}
}
$contentLocation = Join-Path -Path $SccmContentPath -ChildPath $packageName
Copy-Item -Path $PackagePath -Destination $SccmContentPath -Recurse -Force
Write-Output "Copied $PackagePath to $contentLocation"

if ($env:SMS_ADMIN_UI_PATH) { Import-Module (Join-Path -Path (Split-Path -Path $env:SMS_ADMIN_UI_PATH -Parent) -ChildPath 'ConfigurationManager.psd1') }
else { Import-Module ConfigurationManager }
if (-not (Get-PSDrive -Name $SiteCode -ErrorAction SilentlyContinue)) {
	if ($credential) { $null = New-PSDrive -Name $SiteCode -PSProvider CMSite -Root $SccmServer -Credential $credential }
	else { $null = New-PSDrive -Name $SiteCode -PSProvider CMSite -Root $SccmServer }
}
Push-Location "$($SiteCode):\"
try {
	if (-not (Get-CMApplication -Name $packageName)) {
		$null = New-CMApplication -Name $packageName -Publisher (Get-AppVariable 'appVendor') -SoftwareVersion (Get-AppVariable 'appVersion')
	}
	if (Get-CMDeploymentType -ApplicationName $packageName -DeploymentTypeName "$packageName Script") {
		Write-Output "Application $packageName with its script deployment type exists on site $SiteCode already."
	}
	else {
		$null = Add-CMScriptDeploymentType -ApplicationName $packageName -DeploymentTypeName "$packageName Script" -ContentLocation $contentLocation `
			-InstallCommand 'Deploy-Application.exe -DeploymentType "Install" -DeployMode "NonInteractive"' `
			-UninstallCommand 'Deploy-Application.exe -DeploymentType "Uninstall" -DeployMode "NonInteractive"' `
			-ScriptLanguage PowerShell -ScriptText $DetectionCode -InstallationBehaviorType InstallForSystem
		Write-Output "Application $packageName with its script deployment type was created on site $SiteCode."
	}
}
finally {
	Pop-Location
}
