/*
 * One navigable step that hands back its next or previous step.
 */
namespace DominationLicenseUpdater.Infrastructure;

public interface IStage
{
    IStage Next();
    IStage Prev();
    bool CanNext { get; }
    bool CanPrev { get; }
    
    bool NextIsCloseApp { get; set; }
}
