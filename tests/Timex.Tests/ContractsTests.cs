/*
 * Tests for the messaging contracts: JSON round trips of message objects through System.Text.Json
 * with default options, the defaults of the access zone reset message, the device user hash, the
 * queue name and routing key builders, and installation file info taken from an assembly's version
 * resource. RoundTrip is the shared helper; the other tests call the builders and constructors
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using TallaRen.Timex.Messaging.Contracts.Notifications.AccessZones;
using TallaRen.Timex.Messaging.Contracts.PushZK.DeviceData;
using TallaRen.Timex.Messaging.Contracts.Realtime.Smartec;
using TallaRen.Timex.Messaging.Contracts.Realtime.ZkScanner;
using TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemCommandersManager;
using TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemConnectionTest;
using TallaRen.Timex.Messaging.Contracts.Rpc.ExternalSystemSearch;
using TallaRen.Timex.Messaging.Contracts.Rpc.FaceCheck;
using TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService;
using Xunit;
using LenelQueueNames = TallaRen.Timex.Messaging.Contracts.Rpc.Lenel.AccessLevels.QueueNames;
using LprQueueNames = TallaRen.Timex.Messaging.Contracts.Rpc.Lpr.FrameImageBytes.QueueNames;
using RepositoryQueueNames = TallaRen.Timex.Messaging.Contracts.Rpc.RepositoryService.QueueNames;

namespace TallaRen.Timex.Tests
{
    public class ContractsTests
    {
        /// <summary>
        /// Serialises to a JSON string and reads it back with default options, so only what the
        /// serialiser can both write and rebuild reaches the copy.
        /// </summary>
        private static T RoundTrip<T>(T message)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(message));
        }

        [Fact]
        public void MessagesTravelAsJsonWithTheirValues()
        {
            // Results and Similares are filled with collection initialisers, which add to the
            // collections the objects already hold rather than assigning new ones.
            var response = new SearchSimilarResponse
            {
                Type = SearchSimilarResponseType.Error,
                Description = "no face",
                Results =
                {
                    new SearchSimilarResultDto
                    {
                        Id = 7,
                        PhotoWithSelectedFace = new byte[] { 1, 2, 3 },
                        FaceRectangle = new FaceRectangleDto { X = 1, Y = 2, Width = 30, Height = 40 },
                        Distance = 0.25
                    }
                }
            };
            var duplicates = new SearchDuplicatesResultDto { Id = 3, Similares = { [4] = 0.5, [9] = 0.75 } };

            SearchSimilarResponse copy = RoundTrip(response);
            SearchDuplicatesResultDto duplicatesCopy = RoundTrip(duplicates);

            Assert.Equal(SearchSimilarResponseType.Error, copy.Type);
            Assert.Equal("no face", copy.Description);
            SearchSimilarResultDto result = Assert.Single(copy.Results);
            Assert.Equal(new byte[] { 1, 2, 3 }, result.PhotoWithSelectedFace);
            Assert.Equal(40, result.FaceRectangle.Height);
            Assert.Equal(0.25, result.Distance);
            // Dictionary equality compares the key and value pairs, so both entries must survive
            // with their int keys, which JSON writes as property-name strings.
            Assert.Equal(duplicates.Similares, duplicatesCopy.Similares);
        }

        [Fact]
        public void DerivedCommandTravelsWithItsBaseValues()
        {
            var command = new SmartecDeviceRealtimeSubscriptionCommand
            {
                TopicName = "smartec",
                RootId = "root-1",
                IsSubscribe = true,
                Serial = 4001,
                Port = 5000,
                StatusLiveTime = TimeSpan.FromSeconds(30),
                CypherKey = new byte[] { 9, 8 }
            };

            SmartecDeviceRealtimeSubscriptionCommand copy = RoundTrip(command);

            // Comparing the JSON of the source command and the copy checks every serialised
            // property at once, including the TimeSpan and byte array, not only the ones asserted
            // below.
            Assert.Equal(JsonSerializer.Serialize(command), JsonSerializer.Serialize(copy));
            Assert.True(copy.IsSubscribe);
            Assert.Equal("root-1", copy.RootId);
            Assert.Equal(TimeSpan.FromSeconds(30), copy.StatusLiveTime);
        }

        [Fact]
        public void AccessZoneResetMessageKeepsOperatorAndInfo()
        {
            // The info entry is built with null employer pins, and the test expects an empty
            // collection in their place.
            var info = new List<AccessZoneResetInfoDto> { new AccessZoneResetInfoDto(2, 10, null) };

            // A non-null list is kept as the same instance, while a null list is replaced by an
            // empty one; the topic is a fixed constant.
            var withInfo = new AccessZoneResetMessage("admin", info);
            var withoutInfo = new AccessZoneResetMessage("admin", null);

            Assert.Equal("AccessZoneReset", AccessZoneResetMessage.Topic);
            Assert.Equal("admin", withInfo.OperatorName);
            Assert.Same(info, withInfo.ResetInfo);
            Assert.Empty(withInfo.ResetInfo[0].EmployerPins);
            Assert.NotNull(withoutInfo.ResetInfo);
            Assert.Empty(withoutInfo.ResetInfo);
        }

        /// <summary>
        /// Builds the same baseline user on every call, so two calls must hash alike; fields it
        /// leaves unset keep their defaults.
        /// </summary>
        private static DeviceUserDto CreateUser()
        {
            return new DeviceUserDto
            {
                Pin = 12,
                Name = "Ivanov",
                Privilege = DeviceUserDto.PrivilegeLevel.Administrator,
                Password = "",
                Card = 123456,
                StartDate = new DateTime(2026, 1, 1)
            };
        }

        [Fact]
        public void DeviceUserHashFollowsHashedFields()
        {
            string hash = CreateUser().GetHash();

            Assert.Equal(hash, CreateUser().GetHash());

            // Each change alters one field from the baseline and must change the hash, including
            // VerifyMode, Group, TimeZone, EndDate and ViceCard moving off their defaults and
            // Password and Card becoming null.
            var changes = new List<Action<DeviceUserDto>>
            {
                user => user.Pin = 13,
                user => user.Name = "Petrov",
                user => user.Privilege = DeviceUserDto.PrivilegeLevel.User,
                user => user.VerifyMode = 1,
                user => user.Password = null,
                user => user.Card = null,
                user => user.Group = 2,
                user => user.TimeZone = "1",
                user => user.StartDate = new DateTime(2026, 1, 2),
                user => user.EndDate = new DateTime(2027, 1, 1),
                user => user.ViceCard = "77"
            };
            // A fresh user per change keeps changes from adding up, so each assertion tests one
            // field alone.
            foreach (Action<DeviceUserDto> change in changes)
            {
                DeviceUserDto user = CreateUser();
                change(user);
                Assert.NotEqual(hash, user.GetHash());
            }
        }

        [Fact]
        public void ScopedQueueNamesArePrefixedAndSanitised()
        {
            // Worked example: in srv\db-1.main:x/é the backslash, slash and é each become an
            // underscore while letters, digits, '-', '.' and ':' stay, and the oid follows after
            // one more underscore, giving srv_db-1.main:x___7; the space in Timex DB likewise
            // becomes an underscore.
            Assert.Equal(
                "RPC_DeviceService_ExternalSystemCommandersManager_srv_db-1.main:x___7",
                ExternalSystemCommandersManagerQueueNames.GetQueueName(7, "srv\\db-1.main:x/é"));
            Assert.Equal("RPC_DeviceService_Search_Timex_DB_3", ExternalSystemSearchQueueNames.GetQueueName(3, "Timex DB"));
        }

        [Fact]
        public void ScopedQueueNamesRefuseBadOidOrKey()
        {
            // Oids of 0 and -1 raise ArgumentOutOfRangeException; a blank or null key raises
            // ArgumentException, and since Assert.Throws matches the exact type, a null key must
            // not raise ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ExternalSystemCommandersManagerQueueNames.GetQueueName(0, "db"));
            Assert.Throws<ArgumentException>(() => ExternalSystemCommandersManagerQueueNames.GetQueueName(1, " "));
            Assert.Throws<ArgumentOutOfRangeException>(() => ExternalSystemSearchQueueNames.GetQueueName(-1, "db"));
            Assert.Throws<ArgumentException>(() => ExternalSystemSearchQueueNames.GetQueueName(1, null));
        }

        [Fact]
        public void PlainQueueNamesJoinPrefixAndSuffix()
        {
            // Each of these builders joins its fixed prefix and the single given value with one
            // underscore.
            Assert.Equal("RPC_DeviceService_TestConnectAsync_5", ExternalSystemConnectionTestQueueNames.GetQueueName(5));
            Assert.Equal("RPC_LenelPlugin_AccessLevels_root", LenelQueueNames.GetQueueName("root"));
            Assert.Equal("RPC_LPRIntelliVisionPlugin_GetFrameImageBytes_p1", LprQueueNames.GetQueueName("p1"));
            Assert.Equal("RPC_RepositoryService_InstallationFiles_PC-1", RepositoryQueueNames.GetQueueName("PC-1"));
        }

        [Fact]
        public void ZkScannerRoutingKeyJoinsEmployeeAndFinger()
        {
            // Employee 15 and finger 3 give the key 15.3, a dot joining the two numbers.
            Assert.Equal("15.3", ZkScannerRealtimeRoutingKeys.BuildRoutingKey(15, 3));
        }

        [Fact]
        public void InstallationFileInfoIsTakenFromFileVersionInfo()
        {
            // Reads the version resource of the contracts assembly file, then expects the DTO to
            // copy InternalName and FileVersion and to build FileName as
            // InternalName_FileVersion.dll.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(typeof(AccessZoneResetMessage).Assembly.Location);

            var dto = new InstallationFileInfoDto(info);

            Assert.Equal(info.InternalName, dto.InternalName);
            Assert.Equal(info.FileVersion, dto.FileVersion);
            Assert.Equal(info.InternalName + "_" + info.FileVersion + ".dll", dto.FileName);
            Assert.False(string.IsNullOrEmpty(dto.FileVersion));
        }
    }
}
