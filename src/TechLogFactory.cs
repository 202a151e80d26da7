/*
 * Zenject placeholder factory that creates an ITechLog from an ILog.
 */
using Zenject;

public class TechLogFactory : PlaceholderFactory<ILog, ITechLog>
{
}
