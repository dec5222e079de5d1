/*
 * Saves and restores a GameScreen's components as XML of type T. When the screen serializes, each
 * component that is ISerializable with serialization enabled adds its data to T.Components in
 * screen order, and the whole object is written to the stream. Deserializing only reads and keeps
 * the data. The components get it back later, when the screen raises Initialized. The Serializing
 * and Deserializing events let handlers write or read extra fields of T.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace RenbeTec.GameState
{
	public class SerializingEventArgs : EventArgs
	{
		public Stream Stream;

		public SerializingEventArgs(Stream stream)
		{
			Stream = stream;
		}
	}

	public class GameScreenSerializer<T> where T : SerializationEntity, new()
	{
		public class GameScreenSerializerEventArgs : EventArgs
		{
			public T Data;

			public GameScreenSerializerEventArgs(T data)
			{
				Data = data;
			}
		}

		private GameScreen _gameScreen;

		private T _data;

		public event EventHandler<GameScreenSerializerEventArgs> Serializing;
		protected virtual void OnSerializing(T data)
		{
			if (Serializing != null)
				Serializing(this, new GameScreenSerializerEventArgs(data));
		}

		public event EventHandler<GameScreenSerializerEventArgs> Deserializing;
		protected virtual void OnDeserializing(T data)
		{
			if (Deserializing != null)
				Deserializing(this, new GameScreenSerializerEventArgs(data));
		}

		public GameScreenSerializer(GameScreen gameScreen)
		{
			_gameScreen = gameScreen;
			gameScreen.Serializing += gameScreen_Serializing;
			gameScreen.Deserializing += gameScreen_Deserializing;
			gameScreen.Initialized += gameScreen_Initialized;
		}

		private void gameScreen_Initialized(object sender, EventArgs e)
		{
			// _data stays null until something has been saved or loaded, and in that case
			// Initialized restores nothing.
			if (_data != null)
			{
				OnDeserializing(_data);
				int compIdx = 0;
				foreach (var gameComponent in _gameScreen.Components)
				{
					ISerializable serializable = gameComponent as ISerializable;
					if (serializable != null && serializable.SerializationEnabled)
					{
						// Entries are matched by position only, so the screen must hold the same
						// enabled serializable components, in the same order, as when it was
						// saved.
						serializable.Deserialize(_data.Components[compIdx++]);
					}
				}
			}
		}

		private void gameScreen_Serializing(object sender, SerializingEventArgs e)
		{
			_data = new T();
			foreach (var gameComponent in _gameScreen.Components)
			{
				ISerializable serializable = gameComponent as ISerializable;
				if (serializable != null && serializable.SerializationEnabled)
				{
					_data.Components.Add(serializable.Serialize());
				}
			}

			// Handlers run after the components are collected and before the XML is written, so
			// changes they make to the data are saved.
			OnSerializing(_data);

			XmlSerializer ser = new XmlSerializer(typeof(T));
			ser.Serialize(e.Stream, _data);
		}

		private void gameScreen_Deserializing(object sender, SerializingEventArgs e)
		{
			XmlSerializer ser = new XmlSerializer(typeof(T));
			// If the stream holds something other than T, the cast yields null and the next
			// Initialized restores nothing.
			_data = ser.Deserialize(e.Stream) as T;
		}
	}
}
