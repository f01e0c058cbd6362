/*
 * Holds a preview GameObject together with the available action it represents.
 */
using Netrunner.Client;
using Netrunner.Protocol;
using UnityEngine;

public class InstallActionCandidateLocation
{
    public GameObject CandidatePreview;
    public AvailableActionModel Action;
}
