// Stand-in for the in-house chassis: the message broker, over Redis pub/sub (StackExchange.Redis).
// A message is the JSON envelope {"Type":"<DataModels type name>","Message":{...}}; the connection
// string is the setting Redis:Configuration (e.g. "127.0.0.1:6379").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public interface IMessageBroker
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        void Connect();

        void Subscribe(IEnumerable<string> queues);

        void Send(string topic, object message);
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object message)
        {
            this.Message = message;
        }

        public object Message { get; }
    }

    internal sealed class RedisMessageBroker : IMessageBroker
    {
        private static readonly Dictionary<string, Type> messageTypes = typeof(Asset).Assembly.GetTypes()
            .Where(t => t.Namespace == typeof(Asset).Namespace && t.IsClass && t.IsPublic && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .ToDictionary(t => t.Name);

        private readonly object sync = new object();
        private readonly string connectionString;
        private ConnectionMultiplexer redis;

        public RedisMessageBroker(IConfiguration configuration)
        {
            this.connectionString = configuration["Redis:Configuration"] ?? "127.0.0.1:6379";
        }

        public event EventHandler<MessageEventArgs> MessageReceived;

        // Does not throw when Redis is down: the connection is retried in the background.
        public void Connect()
        {
            lock (this.sync)
            {
                if (this.redis != null)
                {
                    return;
                }

                var options = ConfigurationOptions.Parse(this.connectionString);
                options.AbortOnConnectFail = false;
                this.redis = ConnectionMultiplexer.Connect(options);
                Logger.Info($"Message broker {this.connectionString}: " + (this.redis.IsConnected ? "connected" : "not connected yet, retrying"));
            }
        }

        public void Subscribe(IEnumerable<string> queues)
        {
            if (queues == null)
            {
                return;
            }

            this.Connect();
            var subscriber = this.redis.GetSubscriber();
            foreach (var queue in queues.Where(q => !string.IsNullOrEmpty(q)).Distinct())
            {
                subscriber.Subscribe(RedisChannel.Literal(queue)).OnMessage(m => this.OnMessage(m.Message));
                Logger.Info("Subscribed to " + queue);
            }
        }

        public void Send(string topic, object message)
        {
            try
            {
                this.Connect();
                this.redis.GetSubscriber().Publish(RedisChannel.Literal(topic), Pack(message));
            }
            catch (Exception e)
            {
                Logger.Warn($"Send to {topic} failed: {e.Message}", e);
            }
        }

        internal static string Pack(object message)
        {
            var envelope = new JObject
            {
                ["Type"] = message?.GetType().Name,
                ["Message"] = message == null ? JValue.CreateNull() : JToken.FromObject(message, ChassisJson.Serializer),
            };
            return envelope.ToString(Formatting.None);
        }

        // Returns the DataModels object, or the raw text when the type is unknown or the JSON bad.
        internal static object Unpack(string raw)
        {
            try
            {
                JObject envelope;
                using (var reader = new JsonTextReader(new StringReader(raw)) { DateParseHandling = DateParseHandling.None })
                {
                    envelope = JObject.Load(reader);
                }

                var typeName = (string)envelope["Type"];
                if (typeName != null && messageTypes.TryGetValue(typeName, out var type) && envelope["Message"] is JToken message)
                {
                    return message.ToObject(type, ChassisJson.Serializer);
                }

                Logger.Warn($"Broker message of unknown type \"{typeName}\": {raw}");
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                Logger.Warn($"Broker message not valid ({e.Message}): {raw}");
            }

            return raw;
        }

        private void OnMessage(string raw)
        {
            var message = Unpack(raw);
            try
            {
                this.MessageReceived?.Invoke(this, new MessageEventArgs(message));
            }
            catch (Exception e)
            {
                Logger.Warn("Broker message handler failed", e);
            }
        }
    }
}
