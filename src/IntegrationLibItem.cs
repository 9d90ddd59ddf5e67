/*
 * One integration entry, looked up by IntegrationLibrary on zone, text id and type; dateStart and
 * dateFinish are seconds counted from the Unix epoch.
 */
using System;
using UnityEngine;

[Serializable]
public class IntegrationLibItem : BaseLibItem
{
    [SerializeField]
    public string integrationId;
    [SerializeField]
    public int stars;
    [SerializeField]
    public Drops drops;

    [SerializeField]
    public int zoneId;

    [SerializeField]
    public double dateStart;
    [SerializeField]
    public double dateFinish;

    [SerializeField]
    public string type;

    [SerializeField]
    public string text;
    
    [SerializeField]
    public string startTitle;
    
}
