/*
 * Names the two applications the updater can check and install.
 */
namespace TeldeVo.Gui.Models;

public enum TargetApp
{
    InsightLab,
    TalnoLia
}
