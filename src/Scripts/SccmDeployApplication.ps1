<#
.SYNOPSIS
	Imports a toolkit package into SCCM, distributes its content and deploys it to a collection.
.DESCRIPTION
	Runs SccmImportApplication.ps1 beside this script, then distributes the application's content to the
	distribution point group and deploys it to the device or user collection. DeploymentMethod is Required,
	OnDemand (available) or AfterUserRequestAndAdminApproval (available in the application catalog after an
	administrator approves). The application is available from AvailableAt; a required deployment is
	installed by AvailableEndsAt.
#>
Param (
	[Parameter(Mandatory=$true)][string]$PackagePath,
	[Parameter(Mandatory=$true)][string]$CollectionName,
	[ValidateSet('Device','User')][string]$CollectionType = 'Device',
	[Parameter(Mandatory=$true)][string]$DistributionPointGroupName,
	[Parameter(Mandatory=$true)][string]$DetectionCode,
	[ValidateSet('Required','OnDemand','AfterUserRequestAndAdminApproval')][string]$DeploymentMethod = 'OnDemand',
	[Parameter(Mandatory=$true)][string]$AvailableAt,
	[Parameter(Mandatory=$true)][string]$AvailableEndsAt,
	[string]$Account = '',
	[string]$Password = '',
	[Parameter(Mandatory=$true)][string]$SccmServer,
	[Parameter(Mandatory=$true)][string]$SiteCode,
	[Parameter(Mandatory=$true)][string]$SccmContentPath
)
$ErrorActionPreference = 'Stop'

& (Join-Path -Path $PSScriptRoot -ChildPath 'SccmImportApplication.ps1') -PackagePath $PackagePath -DetectionCode $DetectionCode `
	-Account $Account -Password $Password -SccmServer $SccmServer -SiteCode $SiteCode -SccmContentPath $SccmContentPath

if ($DeploymentMethod -eq 'AfterUserRequestAndAdminApproval' -and $CollectionType -ne 'User') {
	throw 'The application catalog serves users: choose a user collection.'
}
$packageName = Split-Path -Path $PackagePath -Leaf
$availableDateTime = [DateTime]::Parse($AvailableAt)
$endDateTime = [DateTime]::Parse($AvailableEndsAt)

Push-Location "$($SiteCode):\"
try {
	Start-CMContentDistribution -ApplicationName $packageName -DistributionPointGroupName $DistributionPointGroupName
	Write-Output "Content of $packageName is distributed to $DistributionPointGroupName."
	if ($DeploymentMethod -eq 'Required') {
		$null = New-CMApplicationDeployment -Name $packageName -CollectionName $CollectionName -DeployAction Install -DeployPurpose Required `
			-AvailableDateTime $availableDateTime -DeadlineDateTime $endDateTime
	}
	else {
		$null = New-CMApplicationDeployment -Name $packageName -CollectionName $CollectionName -DeployAction Install -DeployPurpose Available `
			-AvailableDateTime $availableDateTime -ApprovalRequired ($DeploymentMethod -eq 'AfterUserRequestAndAdminApproval')
	}
	Write-Output "$packageName is deployed to the $CollectionType collection $CollectionName ($DeploymentMethod) from $availableDateTime."
}
finally {
	Pop-Location
}
