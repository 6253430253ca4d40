<#
.SYNOPSIS
	Stand-in for the SCCM site's ConfigurationManager PowerShell module, written for this project (see
	README.md). The site is a server that commands other machines and is not rebuilt: this module has just
	the cmdlets the program's import and deploy scripts call. What they create is kept as JSON files in a
	local folder ($env:CM_STANDIN_STORE, else ConfigurationManagerStandIn in the temp folder), one folder per
	site code, so a later call sees what an earlier one made.
#>

function Get-CMStandInSitePath {
	$location = Get-Location
	if ($location.Drive -and $script:Sites.ContainsKey($location.Drive.Name)) { return $script:Sites[$location.Drive.Name] }
	throw 'Not connected to a site: create the site drive with New-PSDrive -PSProvider CMSite and change to it first.'
}

function Get-CMStandInFile([string]$Kind, [string]$Name) {
	$folder = Join-Path -Path (Get-CMStandInSitePath) -ChildPath $Kind
	$null = New-Item -Path $folder -ItemType Directory -Force
	return Join-Path -Path $folder -ChildPath (($Name -replace '[\\/:*?"<>|]', '_') + '.json')
}

function Save-CMStandInObject([string]$Kind, [string]$Name, $Object) {
	$Object | ConvertTo-Json -Depth 5 | Set-Content -LiteralPath (Get-CMStandInFile $Kind $Name) -Encoding UTF8
	return $Object
}

function Read-CMStandInObject([string]$Kind, [string]$Name) {
	$file = Get-CMStandInFile $Kind $Name
	if (Test-Path -LiteralPath $file) { return Get-Content -LiteralPath $file -Raw | ConvertFrom-Json }
}

$script:Sites = @{}

<#
.SYNOPSIS
	Connects to a site: with -PSProvider CMSite a drive named after the site code is made over the local store;
	every other drive is left to PowerShell's own New-PSDrive.
#>
function New-PSDrive {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true, Position=0)][string]$Name,
		[Parameter(Mandatory=$true, Position=1)][string]$PSProvider,
		[Parameter(Mandatory=$true, Position=2)][string]$Root,
		[PSCredential]$Credential,
		[string]$Description,
		[string]$Scope = 'Global'
	)
	if ($PSProvider -ne 'CMSite') {
		$PSBoundParameters['Scope'] = $Scope
		return Microsoft.PowerShell.Management\New-PSDrive @PSBoundParameters
	}
	$store = if ($env:CM_STANDIN_STORE) { $env:CM_STANDIN_STORE } else { Join-Path -Path ([IO.Path]::GetTempPath()) -ChildPath 'ConfigurationManagerStandIn' }
	$sitePath = Join-Path -Path $store -ChildPath $Name
	$null = New-Item -Path $sitePath -ItemType Directory -Force
	Set-Content -LiteralPath (Join-Path -Path $sitePath -ChildPath 'SiteServer.txt') -Value $Root
	$script:Sites[$Name] = $sitePath
	Microsoft.PowerShell.Management\New-PSDrive -Name $Name -PSProvider FileSystem -Root $sitePath -Scope Global
}

function Get-CMApplication {
	[CmdletBinding()]
	Param ([Parameter(Mandatory=$true)][string]$Name)
	Read-CMStandInObject 'Applications' $Name
}

function New-CMApplication {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)][string]$Name,
		[string]$Publisher = '',
		[string]$SoftwareVersion = '',
		[string]$Description = ''
	)
	if (Get-CMApplication -Name $Name) { throw "An application with the name '$Name' already exists." }
	Save-CMStandInObject 'Applications' $Name ([pscustomobject]@{
		LocalizedDisplayName = $Name; Manufacturer = $Publisher; SoftwareVersion = $SoftwareVersion
		LocalizedDescription = $Description; DateCreated = (Get-Date).ToString('o'); DeploymentTypes = @()
	})
}

function Add-CMScriptDeploymentType {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)][string]$ApplicationName,
		[Parameter(Mandatory=$true)][string]$DeploymentTypeName,
		[Parameter(Mandatory=$true)][string]$ContentLocation,
		[Parameter(Mandatory=$true)][string]$InstallCommand,
		[string]$UninstallCommand = '',
		[ValidateSet('PowerShell','VBScript','JavaScript')][string]$ScriptLanguage = 'PowerShell',
		[Parameter(Mandatory=$true)][string]$ScriptText,
		[ValidateSet('InstallForSystem','InstallForUser','InstallForSystemIfResourceIsDeviceOtherwiseInstallForUser')][string]$InstallationBehaviorType = 'InstallForSystem'
	)
	$application = Get-CMApplication -Name $ApplicationName
	if (-not $application) { throw "No application with the name '$ApplicationName' was found." }
	if (-not (Test-Path -LiteralPath $ContentLocation)) { throw "The content location '$ContentLocation' can't be reached." }
	if (@($application.DeploymentTypes | Where-Object { $_.LocalizedDisplayName -eq $DeploymentTypeName }).Count -gt 0) {
		throw "The application '$ApplicationName' has a deployment type named '$DeploymentTypeName' already."
	}
	$deploymentType = [pscustomobject]@{
		LocalizedDisplayName = $DeploymentTypeName; Technology = 'Script'; ContentLocation = $ContentLocation
		InstallCommandLine = $InstallCommand; UninstallCommandLine = $UninstallCommand
		DetectionScriptLanguage = $ScriptLanguage; DetectionScript = $ScriptText; InstallationBehaviorType = $InstallationBehaviorType
	}
	$application.DeploymentTypes = @($application.DeploymentTypes) + $deploymentType
	$null = Save-CMStandInObject 'Applications' $ApplicationName $application
	$deploymentType
}

function Get-CMDeploymentType {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)][string]$ApplicationName,
		[string]$DeploymentTypeName = '*'
	)
	$application = Get-CMApplication -Name $ApplicationName
	if (-not $application) { throw "No application with the name '$ApplicationName' was found." }
	@($application.DeploymentTypes) | Where-Object { $_.LocalizedDisplayName -like $DeploymentTypeName }
}

function Start-CMContentDistribution {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)][string]$ApplicationName,
		[Parameter(Mandatory=$true)][string]$DistributionPointGroupName
	)
	$application = Get-CMApplication -Name $ApplicationName
	if (-not $application) { throw "No application with the name '$ApplicationName' was found." }
	if (@($application.DeploymentTypes).Count -eq 0) { throw "The application '$ApplicationName' has no content to distribute." }
	$null = Save-CMStandInObject 'ContentDistributions' "$ApplicationName@$DistributionPointGroupName" ([pscustomobject]@{
		ApplicationName = $ApplicationName; DistributionPointGroupName = $DistributionPointGroupName
		ContentLocations = @($application.DeploymentTypes | ForEach-Object { $_.ContentLocation }); DateStarted = (Get-Date).ToString('o')
	})
}

function New-CMApplicationDeployment {
	[CmdletBinding()]
	Param (
		[Parameter(Mandatory=$true)][string]$Name,
		[Parameter(Mandatory=$true)][string]$CollectionName,
		[ValidateSet('Install','Uninstall')][string]$DeployAction = 'Install',
		[ValidateSet('Available','Required')][string]$DeployPurpose = 'Available',
		[DateTime]$AvailableDateTime = (Get-Date),
		[DateTime]$DeadlineDateTime,
		[bool]$ApprovalRequired = $false
	)
	$application = Get-CMApplication -Name $Name
	if (-not $application) { throw "No application with the name '$Name' was found." }
	if ($DeployPurpose -eq 'Required' -and -not $PSBoundParameters.ContainsKey('DeadlineDateTime')) { throw 'A required deployment needs a deadline.' }
	if ($PSBoundParameters.ContainsKey('DeadlineDateTime') -and $DeadlineDateTime -lt $AvailableDateTime) { throw 'The deadline lies before the available time.' }
	Save-CMStandInObject 'Deployments' "$Name@$CollectionName" ([pscustomobject]@{
		ApplicationName = $Name; CollectionName = $CollectionName; DeployAction = $DeployAction; DeployPurpose = $DeployPurpose
		AvailableDateTime = $AvailableDateTime.ToString('o')
		DeadlineDateTime = $(if ($PSBoundParameters.ContainsKey('DeadlineDateTime')) { $DeadlineDateTime.ToString('o') } else { $null })
		ApprovalRequired = $ApprovalRequired
	})
}

Export-ModuleMember -Function New-PSDrive, Get-CMApplication, New-CMApplication, Add-CMScriptDeploymentType, Get-CMDeploymentType, Start-CMContentDistribution, New-CMApplicationDeployment
