/*
 * Contract for a device command: build request bytes, then validate and store the reply.
 */
using Solriro.Devices;

namespace Solriro.Commands
{
	interface ICommand {
		byte[] GetBytes();
		void SetResponse(byte[] response);
		bool ValidResponse(byte[] response);
	}
}
