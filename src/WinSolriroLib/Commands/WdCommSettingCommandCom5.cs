/*
 * Builds the request that writes a device's network and port settings, and reads back its short
 * reply. The constructor turns text MAC, IP, mask and gateway strings plus two port-setting
 * structs into TWdCommSettingCommand fields. GetBytes lays those fields out one after another in a
 * scratch buffer and trims it to the bytes used. ValidResponse checks a reply's length and first
 * two bytes, and SetResponse copies the reply's three header bytes into wdResult without checking
 * them.
 */
using System;
using System.Text;

namespace Solriro.Commands
{
	public class WdCommSettingCommandCom5 : WdCommand
	{
		/// <summary>
		/// Field order here matches the order GetBytes writes them; unitName and password get a
		/// one-byte length prefix when serialized, while macAddress is copied without one.
		/// </summary>
		protected struct TWdCommSettingCommand
		{
			public TWdHeader wdHeader;
			public byte[] macAddress;              // 6byte
			public byte[] unitName;                // 1+X byte
			public byte[] password;                // 1+X byte
			public byte dhcp;                      // 1byte
			public uint ipAddress;                 // 4byte
			public uint subnetMask;                // 4byte
			public uint gateway;                   // 4byte
			public WdCommReadCommandCom5.TWdNetBase com1;         // 16byte
			public WdCommReadCommandCom5.TWdNetMode com2;         // 24byte ver1.1の場合は0バイト
		}

		protected struct TWdCommSettingResult
		{
			public TWdHeader wdHeader;             // 2byte
		}

		private TWdCommSettingCommand wdCommand;
		private TWdCommSettingResult wdResult;

		public WdCommSettingCommandCom5(string macAddr, string unitName, string password, byte dhcp
			, string ipAddr, string subnetMask, string gateway
			, WdCommReadCommandCom5.TWdNetBase com1, WdCommReadCommandCom5.TWdNetMode com2)
		{
			// The header is three bytes: a start marker, the command code and an extended byte
			// fixed at zero. GetBytes writes them first, and ValidResponse checks the reply's
			// first byte against the same WDCOMMAND_HEAD marker.
			wdCommand.wdHeader.header = WDCOMMAND_HEAD;
			wdCommand.wdHeader.command = WdCommandCode.SetWriteV101;
			wdCommand.wdHeader.extended = 0x00;

			// ConvMacAddr fills macAddress through ref from offset 0; GetBytes copies however many
			// bytes that array holds.
			EthernetCommon.ConvMacAddr(macAddr, ref wdCommand.macAddress, 0);
			wdCommand.unitName = EthernetCommon.GetBytes(unitName);
			wdCommand.password = EthernetCommon.GetBytes(password);
			wdCommand.dhcp = dhcp;
			// Each address is parsed and then passed through SwapUS32 before storage; GetBytes
			// writes it with BitConverter, so the byte order on the wire is the combined effect of
			// the two.
			wdCommand.ipAddress = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(ipAddr));
			wdCommand.subnetMask = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(subnetMask));
			wdCommand.gateway = EthernetCommon.SwapUS32(EthernetCommon.ConvIp(gateway));
			// Both port structs are stored as given; com2 is serialized only when com1.cmdVer is
			// nonzero.
			wdCommand.com1 = com1;
			wdCommand.com2 = com2;
		
		}

		/// <summary>
		/// 送信結果の返り値が正常かどうか検査します
		/// </summary>
		/// <param name="response"></param>
		/// <returns></returns>
		public override bool ValidResponse(byte[] response)
		{
			// Length is checked before the index reads below, so a short reply cannot be read past
			// its end; a null reply throws instead of returning false.
			if (response.Length < WDCOMMAND_HEADER_LENGTH) {
				return false;
			}

			// Besides the start marker, the second byte must equal the literal 0xD3; no other
			// bytes of the reply are checked.
			if ((response[0] != WDCOMMAND_HEAD) || (response[1] != 0xD3))
			{
				return false;
			}

			return true;
		}

		public override byte[] GetBytes()
		{
			// Writes into a WDCOMMAND_MAX_LENGTH scratch buffer; if the strings and answer data
			// together go past it, the writes throw instead of truncating.
			byte[] ret = new byte[WDCOMMAND_MAX_LENGTH];

			int pos = 0;
			ret[pos++] = wdCommand.wdHeader.header;
			ret[pos++] = (byte)(wdCommand.wdHeader.command);
			ret[pos++] = wdCommand.wdHeader.extended;

			Array.Copy(wdCommand.macAddress, 0, ret, pos, wdCommand.macAddress.Length);
			pos += wdCommand.macAddress.Length;

			// Writes a one-byte length prefix, then the bytes: for example, a 5-byte unit name
			// writes 0x05 and then those 5 bytes, moving pos forward by 6.
			ret[pos++] = (byte)wdCommand.unitName.Length;
			Array.Copy(wdCommand.unitName, 0, ret, pos, wdCommand.unitName.Length);
			pos += wdCommand.unitName.Length;

			ret[pos++] = (byte)wdCommand.password.Length;
			Array.Copy(wdCommand.password, 0, ret, pos, wdCommand.password.Length);
			pos += wdCommand.password.Length;

			ret[pos++] = wdCommand.dhcp;

			// BitConverter emits each uint in the machine's byte order, four bytes each for
			// address, mask and gateway.
			byte[] ipBytes = BitConverter.GetBytes(wdCommand.ipAddress);
			Array.Copy(ipBytes, 0, ret, pos, ipBytes.Length);
			pos += ipBytes.Length;

			byte[] subBytes = BitConverter.GetBytes(wdCommand.subnetMask);
			Array.Copy(subBytes, 0, ret, pos, subBytes.Length);
			pos += subBytes.Length;

			byte[] gateBytes = BitConverter.GetBytes(wdCommand.gateway);
			Array.Copy(gateBytes, 0, ret, pos, gateBytes.Length);
			pos += gateBytes.Length;

			// The mode fields are cast to one byte each; the numeric fields after them take as
			// many bytes as their declared types, and that sets the size of this block.
			ret[pos++] = (byte)wdCommand.com1.comMode;
 			ret[pos++] = (byte)wdCommand.com1.clientConnection;

			byte[] listenPortBytes = BitConverter.GetBytes(wdCommand.com1.listenPort);
			Array.Copy(listenPortBytes, 0, ret, pos, listenPortBytes.Length);
			pos += listenPortBytes.Length;

			byte[] disTmServerBytes = BitConverter.GetBytes(wdCommand.com1.disconnectTimeForServer);
			Array.Copy(disTmServerBytes, 0, ret, pos, disTmServerBytes.Length);
			pos += disTmServerBytes.Length;

			byte[] ipAddrDevBytes = BitConverter.GetBytes(wdCommand.com1.ipAddressForDevice);
			Array.Copy(ipAddrDevBytes, 0, ret, pos, ipAddrDevBytes.Length);
			pos += ipAddrDevBytes.Length;

			byte[] portDevBytes = BitConverter.GetBytes(wdCommand.com1.portForDevice);
			Array.Copy(portDevBytes, 0, ret, pos, portDevBytes.Length);
			pos += portDevBytes.Length;

			byte[] sourcePortBytes = BitConverter.GetBytes(wdCommand.com1.sourcePort);
			Array.Copy(sourcePortBytes, 0, ret, pos, sourcePortBytes.Length);
			pos += sourcePortBytes.Length;

			byte[] disTmClientBytes = BitConverter.GetBytes(wdCommand.com1.disconnectTimeForClient);
			Array.Copy(disTmClientBytes, 0, ret, pos, disTmClientBytes.Length);
			pos += disTmClientBytes.Length;

 			byte[] retryIntervalBytes = BitConverter.GetBytes(wdCommand.com1.retryInterval);
			Array.Copy(retryIntervalBytes, 0, ret, pos, retryIntervalBytes.Length);
			pos += retryIntervalBytes.Length;

			ret[pos++] = (byte)wdCommand.com1.comSpeed;
			ret[pos++] = wdCommand.com1.cmdVer;

			// When cmdVer is zero, the whole com2 block is left out and the message ends at the
			// cmdVer byte.
			if (wdCommand.com1.cmdVer != 0)
			{
				byte[] recvTmBytes = BitConverter.GetBytes(wdCommand.com2.recvTimeout);
				Array.Copy(recvTmBytes, 0, ret, pos, recvTmBytes.Length);
				pos += recvTmBytes.Length;

				byte[] termCheckBytes = BitConverter.GetBytes(wdCommand.com2.termCheckTime);
				Array.Copy(termCheckBytes, 0, ret, pos, termCheckBytes.Length);
				pos += termCheckBytes.Length;

				ret[pos++] = (byte)wdCommand.com2.comTermCode;
				ret[pos++] = (byte)wdCommand.com2.genTermCode;
				ret[pos++] = (byte)wdCommand.com2.doAnswerRcvTmo;
				// answerRcvTmoData uses the same one-byte length prefix as unitName and password.
				ret[pos++] = (byte)wdCommand.com2.answerRcvTmoData.Length;
				Array.Copy(wdCommand.com2.answerRcvTmoData, 0, ret, pos, wdCommand.com2.answerRcvTmoData.Length);
				pos += wdCommand.com2.answerRcvTmoData.Length;

				ret[pos++] = wdCommand.com2.telnet;
			}

			// Trims the scratch buffer to the pos bytes actually written, so no zero padding is
			// sent.
			Array.Resize(ref ret, pos);

			return ret;
		}

		public override void SetResponse(byte[] response)
		{
			// Any exception, such as one from a reply shorter than three bytes, is swallowed,
			// leaving wdResult with whatever fields were set before the failure.
			try
			{
				wdResult.wdHeader.header = response[0];
				// The command byte's top bit is cleared before storing; for example, 0xD3 becomes
				// 0x53.
				wdResult.wdHeader.command = (WdCommandCode)(response[1] & ~0x80);
				wdResult.wdHeader.extended = response[2];
			}
			catch (Exception)
			{
			}
		}
	}
}
