using System;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;

namespace Saxon.Api.Support
{
    /// <summary>
    /// Lets the engine use a ResultDocumentHandler of the API: each secondary result document goes
    /// to the receiver of the destination that the handler chooses for it.
    /// </summary>
    public class ResultDocumentHandlerWrapper : ResultDocumentResolver
    {
        private readonly ResultDocumentHandler handler;
        private readonly PipelineConfiguration pipe;

        public ResultDocumentHandlerWrapper(ResultDocumentHandler handler, PipelineConfiguration pipe)
        {
            this.handler = handler;
            this.pipe = pipe;
        }

        public Receiver resolve(XPathContext context, string href, string baseUri, SerializationProperties properties)
        {
            Uri baseUriObj = string.IsNullOrEmpty(baseUri) ? null : new Uri(baseUri);
            IDestination destination = handler(href, baseUriObj);
            if (destination == null)
            {
                return null;
            }
            return destination.UnderlyingDestination.getReceiver(pipe, properties);
        }
    }
}
