/*
 * Exposes a left pedal, a right pedal and a slide, each as a template axis, in Rewired's
 * controller-template namespace.
 */
namespace Rewired
{
    /// <summary>
    /// Use this interface to create a flight pedals Custom Controller template.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate
    {
        
        IControllerTemplateAxis leftPedal { get; }
        
        IControllerTemplateAxis rightPedal { get; }
        
        IControllerTemplateAxis slide { get; }
        
    }
}
