/*
 * Adapts a delegate to IControllerMapper: GetController passes the message type and pipe context
 * straight to it and returns its result unchanged, including null, which ApiPipeHandler answers
 * with NotImplemented.
 */
using System;
using Quabevia.Licensing.Client.Communication.Controllers;

namespace Quabevia.Licensing.Client.Communication
{
    internal class ControllerMapper : IControllerMapper
    {
        private Func<string, IPipeContext, IController> m_ControllerMapper;

        public ControllerMapper(Func<string, IPipeContext, IController> controllerMapper)
        {
          m_ControllerMapper = controllerMapper;
        }

        public IController GetController(string messageType, IPipeContext pipeContext)
        {
            return m_ControllerMapper(messageType, pipeContext);
        }
    }
}
