using System;
using System.Collections.Generic;
using System.Linq;
using MivoLin.Core;
using Xunit;

namespace MivoLin.Tests
{
	[Collection("install")]
	public class CoreTests
	{
		public CoreTests()
		{
			TestInstall.Ensure();
		}

		[Fact]
		public void ChannelsAreSavedLoadedMappedAndDeleted()
		{
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values ('Tuner A', 'DVB-T tuner', 1, 2)");
			Board board = Board.GetAllBoards().Last();

			Channel dvb = new Channel { SourceType = "DVB-T", PreferredName = "One HD", Description = "", SID = 4164, TSID = 4100, ONID = 9018, Frequency = 490000, ServiceType = 25 };
			dvb.Save(board);
			Channel analog = new Channel { SourceType = "Analog", PreferredName = "Ch 5", Description = "", ChannelNumber = 5, BroadcastSource = 1, VideoFormat = 2 };
			analog.Save();

			Channel loaded = Channel.GetChannelByOID(dvb.ID);
			Assert.Equal("One HD", loaded.PreferredName);
			Assert.Equal(4164, loaded.SID);
			Assert.Equal(490000, loaded.Frequency);
			Assert.Equal("DVB-T", loaded.SourceType);
			Assert.Equal(25, loaded.ServiceType);
			Assert.True(loaded.HasMapping(board));
			Channel loadedAnalog = Channel.GetChannelByPreferenceNumber(analog.PreferredNumber);
			Assert.Equal("Analog", loadedAnalog.SourceType);
			Assert.Equal(2, loadedAnalog.VideoFormat);
			Assert.False(loadedAnalog.HasMapping(board));
			loadedAnalog.CreateMapping(board);
			Assert.True(loadedAnalog.HasMapping(board));

			loaded.Delete();
			loadedAnalog.Delete();
			Assert.Null(Channel.GetChannelByOID(dvb.ID));
			Assert.DoesNotContain(Channel.GetAllChannels(), c => c.ID == analog.ID);
		}
	}
}
